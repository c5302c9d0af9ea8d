using System;
using System.Collections.Generic;

namespace Alsanor.Signals
{
	/// <summary>
	/// Same scheme as the two-argument signal, with no arguments.
	/// </summary>
	public class Signal : IBaseSignal
	{
		private Action	fastInvocationListener;
		private List<Action>	listeners;

		private int executionCount;
		private bool didRemoveFromList;

		public void Dispatch()
		{
			this.executionCount++;
			int start = listeners == null ? 0 : listeners.Count;

			if (fastInvocationListener != null)
			{
				fastInvocationListener();
			}

			if(listeners != null)
			{
				for (int i = 0; i < start; ++i)
				{
					var callback = listeners[i];
					if (callback != null)
					{
						callback();
					}
				}
			}

			this.executionCount--;
			if (this.executionCount == 0 && this.didRemoveFromList)
			{
				if (listeners != null)
				{
					listeners.RemoveAll(c => c == null);
				}

				this.didRemoveFromList = false;
			}
		}

		public void AddListener(Action callback)
		{
			if (this.fastInvocationListener == null && (listeners == null || !listeners.Contains(callback)))
			{
				this.fastInvocationListener = callback;
				return;
			}

			if (this.fastInvocationListener == callback)
			{
				return;
			}

			if (listeners == null)
			{
				listeners = new List<Action>();
			}

			if (!listeners.Contains(callback))
			{
				listeners.Add(callback);
			}
		}

		public void RemoveListener(Action callback)
		{
			if (this.fastInvocationListener == callback)
			{
				this.fastInvocationListener = null;
			}
			else if(listeners != null)
			{
				var idx = listeners.IndexOf(callback);
				if (idx != -1)
				{
					listeners[idx] = null;
					this.didRemoveFromList = true;
				}
			}
		}

		public void RemoveAllListeners()
		{
			this.fastInvocationListener = null;
			if (listeners != null)
			{
				for (int i = 0; i < listeners.Count; ++i)
				{
					listeners[i] = null;
					this.didRemoveFromList = true;
				}
			}
		}
	}

	/// <summary>
	/// Same scheme as the two-argument signal, with one argument.
	/// </summary>
	public class Signal<T0> : IBaseSignal
	{
		private Action<T0>	fastInvocationListener;
		private List<Action<T0>>	listeners;

		private int executionCount;
		private bool didRemoveFromList;

		public void Dispatch(T0 t0)
		{
			this.executionCount++;
			int start = listeners == null ? 0 : listeners.Count;

			if (fastInvocationListener != null)
			{
				fastInvocationListener(t0);
			}

			if(listeners != null)
			{
				for (int i = 0; i < start; ++i)
				{
					var callback = listeners[i];
					if (callback != null)
					{
						callback(t0);
					}
				}
			}

			this.executionCount--;
			if (this.executionCount == 0 && this.didRemoveFromList)
			{
				if (listeners != null)
				{
					listeners.RemoveAll(c => c == null);
				}

				this.didRemoveFromList = false;
			}
		}

		public void AddListener(Action<T0> callback)
		{
			if (this.fastInvocationListener == null && (listeners == null || !listeners.Contains(callback)))
			{
				this.fastInvocationListener = callback;
				return;
			}

			if (this.fastInvocationListener == callback)
			{
				return;
			}

			if (listeners == null)
			{
				listeners = new List<Action<T0>>();
			}

			if (!listeners.Contains(callback))
			{
				listeners.Add(callback);
			}
		}

		public void RemoveListener(Action<T0> callback)
		{
			if (this.fastInvocationListener == callback)
			{
				this.fastInvocationListener = null;
			}
			else if(listeners != null)
			{
				var idx = listeners.IndexOf(callback);
				if (idx != -1)
				{
					listeners[idx] = null;
					this.didRemoveFromList = true;
				}
			}
		}

		public void RemoveAllListeners()
		{
			this.fastInvocationListener = null;
			if (listeners != null)
			{
				for (int i = 0; i < listeners.Count; ++i)
				{
					listeners[i] = null;
					this.didRemoveFromList = true;
				}
			}
		}
	}
}
