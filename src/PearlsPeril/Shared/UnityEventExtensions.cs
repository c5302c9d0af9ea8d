/*
 * Subscribes a UnityEvent listener and returns a handle that unsubscribes it. The remove action is
 * cleared after the first Dispose, so later Dispose calls do nothing.
 */
using System;
using UnityEngine.Events;

namespace PearlsPeril.Shared
{
	public static class UnityEventExtensions
	{
		/// <summary>
		/// Disposing the result removes the listener.
		/// </summary>
		public static IDisposable AddDisposableListener(this UnityEvent unityEvent, UnityAction call)
		{
			unityEvent.AddListener(call);
			return new Subscription(() => unityEvent.RemoveListener(call));
		}

		private sealed class Subscription : IDisposable
		{
			private Action remove;

			public Subscription(Action remove)
			{
				this.remove = remove;
			}

			public void Dispose()
			{
				if (remove != null)
				{
					remove();
					remove = null;
				}
			}
		}
	}
}
