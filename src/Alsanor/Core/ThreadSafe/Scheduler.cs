using System;
using System.Collections.Generic;
using UnityEngine;

namespace Alsanor.Core.ThreadSafe {
	public class Scheduler : MonoBehaviour {
		static readonly Queue<Action> Pending = new Queue<Action>();
		static Scheduler instance;

		// Queued actions run in the next Update of the one scheduler object, on the main thread.
		public static void ExecuteOnMainThread(Action action) {
			lock (Pending) {
				Pending.Enqueue(action);
				if (instance == null) {
					instance = new GameObject("Scheduler").AddComponent<Scheduler>();
					DontDestroyOnLoad(instance.gameObject);
				}
			}
		}

		void Update() {
			Action[] actions;
			lock (Pending) {
				actions = Pending.ToArray();
				Pending.Clear();
			}

			foreach (Action action in actions)
				action();
		}
	}
}
