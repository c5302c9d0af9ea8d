/*
 * Signals store callbacks and invoke them when Dispatch is called. The class comes in four arities
 * that share the same logic. The first callback added to an empty signal goes into a dedicated
 * field and is called before the others, and later callbacks go into a list that is created on
 * first use. Removing a list entry only nulls its slot, so the indices stay valid while a dispatch
 * loop walks the list. A counter of running dispatches delays compacting the null slots until the
 * outermost Dispatch has finished, which also covers callbacks that dispatch the same signal
 * again.
 */
using System;
using System.Collections.Generic;
namespace Alsanor.Signals
{
	/// <summary>
	/// Same scheme as the two-argument signal, with no arguments.
	/// </summary>
	public class Signal : IBaseSignal
	{
		/// <summary>
		/// Holds one callback outside the list. AddListener fills this field whenever it is empty,
		/// so a signal with only one listener never allocates the list.
		/// </summary>
		private Action	fastInvocationListener;
		/// <summary>
		/// Null until a second distinct callback is added. It can contain null slots left by
		/// removals until a Dispatch compacts it.
		/// </summary>
		private List<Action>	listeners;

		/// <summary>
		/// Number of Dispatch calls currently running on this signal, counting nested ones.
		/// </summary>
		private int executionCount;
		/// <summary>
		/// Set when a list slot has been nulled, so the end of Dispatch knows a compaction pass is
		/// needed.
		/// </summary>
		private bool didRemoveFromList;

		public void Dispatch()
		{
			this.executionCount++;
			// The count is captured before any callback runs. Callbacks appended during this
			// dispatch lie past it and first run on the next Dispatch.
			int start = listeners == null ? 0 : listeners.Count;

			if (fastInvocationListener != null)
			{
				fastInvocationListener();
			}

			if(listeners != null)
			{
				// Example: with listeners [A, B, C], if B removes C, the slot at index 2 becomes
				// null and C is skipped in this pass. If B removes A instead, C still runs, and
				// the list is compacted to [B, C] afterwards.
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
			// Only a Dispatch that is not nested inside another compacts the list. Compacting
			// inside a nested call would shift indices under the outer loop.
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
			// An empty fast slot takes the callback unless the callback is already in the list, so
			// the same callback is never stored in both places.
			if (this.fastInvocationListener == null && (listeners == null || !listeners.Contains(callback)))
			{
				this.fastInvocationListener = callback;
				return;
			}

			// Adding the callback that already sits in the fast slot does nothing.
			if (this.fastInvocationListener == callback)
			{
				return;
			}

			if (listeners == null)
			{
				listeners = new List<Action>();
			}

			// Duplicates are ignored, so each callback is stored at most once.
			if (!listeners.Contains(callback))
			{
				listeners.Add(callback);
			}
		}

		public void RemoveListener(Action callback)
		{
			// Only the fast slot is cleared here and the list is not searched. AddListener never
			// stores a callback in both places.
			if (this.fastInvocationListener == callback)
			{
				this.fastInvocationListener = null;
			}
			else if(listeners != null)
			{
				var idx = listeners.IndexOf(callback);
				if (idx != -1)
				{
					// The slot is nulled rather than removed so that a running Dispatch keeps
					// valid indices. The null is cleared when an outermost Dispatch ends, and
					// until then it stays in the list.
					listeners[idx] = null;
					this.didRemoveFromList = true;
				}
			}
		}

		public void RemoveAllListeners()
		{
			// Slots are nulled for the same reason as in RemoveListener, and the list object is
			// kept.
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

		/// <summary>
		/// Same fields and rules as the no-argument signal. The argument is passed unchanged to the
		/// fast slot and to every non-null list slot.
		/// </summary>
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

	public class Signal<T0, T1> : IBaseSignal
	{
		private Action<T0, T1>	fastInvocationListener;
		private List<Action<T0, T1>>	listeners;
		private int	executionCount;
		private bool didRemoveFromList;
		
		/// <summary>
		/// Returns true if the fast slot or any list slot is non-null. Null slots that no Dispatch
		/// has compacted yet are not counted.
		/// </summary>
		public bool HasListeners()
		{
			if (fastInvocationListener != null)
			{
				return true;
			}
			
			if (listeners == null)
			{
				return false;
			}
			
			for (int i = 0; i < listeners.Count; ++i)
			{
				if (listeners[i] != null)
				{
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Works like the no-argument Dispatch and passes both arguments to each live callback.
		/// </summary>
		public void Dispatch(T0 t0, T1 t1)
		{
			this.executionCount++;
			int start = listeners == null ? 0 : listeners.Count;
			
			if (fastInvocationListener != null)
			{
				fastInvocationListener(t0, t1);
			}
			
			if(listeners != null)
            {
                for (int i = 0; i < start; ++i)
                {
                    var callback = listeners[i];
                    if (callback != null)
                    {
                        callback(t0, t1);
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
		
		public void AddListener(Action<T0, T1> callback)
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
				listeners = new List<Action<T0, T1>>();
			}
		
			if (!listeners.Contains(callback))
			{
				listeners.Add(callback);
			}
		}
		
		public void RemoveListener(Action<T0, T1> callback)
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
	
	public class Signal<T0, T1, T2> : IBaseSignal
	{
		private Action<T0, T1, T2>	fastInvocationListener;
		private List<Action<T0, T1, T2>>	listeners;
		
		private int executionCount;
		private bool didRemoveFromList;
		
		public bool HasListeners()
		{
			if (fastInvocationListener != null)
			{
				return true;
			}
			
			if (listeners == null)
			{
				return false;
			}
			
			for (int i = 0; i < listeners.Count; ++i)
			{
				if (listeners[i] != null)
				{
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Same snapshot, nesting and compaction rules as the other arities.
		/// </summary>
		public void Dispatch(T0 t0, T1 t1, T2 t2)
		{
			this.executionCount++;
			int start = listeners == null ? 0 : listeners.Count;
			
			if (fastInvocationListener != null)
			{
				fastInvocationListener(t0, t1, t2);
			}
			
			if(listeners != null)
            {
                for (int i = 0; i < start; ++i)
                {
                    var callback = listeners[i];
                    if (callback != null)
                    {
                        callback(t0, t1, t2);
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
		
		public void AddListener(Action<T0, T1, T2> callback)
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
				listeners = new List<Action<T0, T1, T2>>();
			}
		
			if (!listeners.Contains(callback))
			{
				listeners.Add(callback);
			}
		}
		
		public void RemoveListener(Action<T0, T1, T2> callback)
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
