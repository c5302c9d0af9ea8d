/*
 * Queues actions from any thread under a lock and runs them from Update on the Unity object, one
 * batch per frame.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Alsanor.ThreadSafe {
	public class MainThreadComputationQueue : MonoBehaviour {
		static readonly Queue<System.Action> Inbox = new Queue<System.Action>();

		public static MainThreadComputationQueue Shared;

		public static void Enqueue(System.Action a) {
			lock (Inbox) {
				Inbox.Enqueue(a);
			}
		}

		public void Start() {
			Shared = this;
		}

		public void Update() {
			System.Action[] all = null;
			lock (Inbox) {
				if (Inbox.Count > 0) {
					// The batch is copied and cleared under the lock but run outside it, so
					// actions queued meanwhile wait for the next Update.
					all = Inbox.ToArray();
					Inbox.Clear();
				}
			}

			if (all != null)
				foreach (var computation in all)
					computation();
		}
	}
}
