/*
 * Keeps a stack of back handlers, and on each Cancel press only the most recently pushed one runs.
 * The presses are read by a listener object that is created on the first push and survives scene
 * loads.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Alsanor.UnityFramework
{
	public static class BackButtonHandler
	{
		static readonly List<Action> handlers = new List<Action>();
		static GameObject listener;

		public static void PushBackButtonHandler(Action handler)
		{
			if (listener == null)
			{
				listener = new GameObject("BackButtonListener");
				UnityEngine.Object.DontDestroyOnLoad(listener);
				listener.AddComponent<BackButtonListener>();
			}
			handlers.Add(handler);
		}

		public static void PopBackButtonHandler(Action handler)
		{
			// LastIndexOf removes the newest copy of a handler pushed twice; unknown handlers are
			// ignored.
			int index = handlers.LastIndexOf(handler);
			if (index >= 0)
			{
				handlers.RemoveAt(index);
			}
		}

		class BackButtonListener : MonoBehaviour
		{
			void Update()
			{
				if (Input.GetButtonDown("Cancel") && handlers.Count > 0)
				{
					handlers[handlers.Count - 1]();
				}
			}
		}
	}
}
