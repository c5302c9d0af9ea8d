using System;
using System.Collections.Generic;

namespace Alsanor.Signals
{
	/// <summary>
	/// Listener bookkeeping shared by the PPSignal variants. A callback is held once. Dispatch
	/// calls the listeners present when it starts, skipping any removed meanwhile; a once-listener
	/// is dropped before it is called.
	/// </summary>
	public abstract class APPSignal<TCallback> where TCallback : class
	{
		private sealed class Listener
		{
			public TCallback callback;
			public bool once;
			public bool removed;
		}

		private sealed class Subscription : IDisposable
		{
			private APPSignal<TCallback> signal;
			private readonly TCallback callback;

			public Subscription(APPSignal<TCallback> signal, TCallback callback)
			{
				this.signal = signal;
				this.callback = callback;
			}

			public void Dispose()
			{
				if (signal != null)
				{
					signal.RemoveListener(callback);
					signal = null;
				}
			}
		}

		private readonly List<Listener> listeners = new List<Listener>();

		public void AddListener(TCallback callback)
		{
			Add(callback, false);
		}

		public void AddListenerOnce(TCallback callback)
		{
			Add(callback, true);
		}

		/// <summary>
		/// Disposing the result removes the listener.
		/// </summary>
		public IDisposable AddDisposableListener(TCallback callback)
		{
			Add(callback, false);
			return new Subscription(this, callback);
		}

		public void RemoveListener(TCallback callback)
		{
			var index = listeners.FindIndex(l => l.callback.Equals(callback));
			if (index != -1)
			{
				listeners[index].removed = true;
				listeners.RemoveAt(index);
			}
		}

		public void RemoveAllListeners()
		{
			foreach (var listener in listeners)
			{
				listener.removed = true;
			}
			listeners.Clear();
		}

		/// <summary>
		/// Removal is checked at each call, so a listener removed by an earlier one in the same
		/// dispatch is not called.
		/// </summary>
		protected void Invoke(Action<TCallback> call)
		{
			foreach (var listener in listeners.ToArray())
			{
				if (listener.removed)
				{
					continue;
				}
				if (listener.once)
				{
					listener.removed = true;
					listeners.Remove(listener);
				}
				call(listener.callback);
			}
		}

		private void Add(TCallback callback, bool once)
		{
			if (!listeners.Exists(l => l.callback.Equals(callback)))
			{
				listeners.Add(new Listener { callback = callback, once = once });
			}
		}
	}

	public class PPSignal : APPSignal<Action>
	{
		public void Dispatch()
		{
			Invoke(callback => callback());
		}
	}

	public class PPSignal<T> : APPSignal<Action<T>>
	{
		public void Dispatch(T value)
		{
			Invoke(callback => callback(value));
		}
	}

	public class PPSignal<T1, T2> : APPSignal<Action<T1, T2>>
	{
		public void Dispatch(T1 value1, T2 value2)
		{
			Invoke(callback => callback(value1, value2));
		}
	}

	public class PPSignal<T1, T2, T3> : APPSignal<Action<T1, T2, T3>>
	{
		public void Dispatch(T1 value1, T2 value2, T3 value3)
		{
			Invoke(callback => callback(value1, value2, value3));
		}
	}
}
