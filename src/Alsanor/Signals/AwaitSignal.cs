/*
 * Turns a PPSignal into a one-shot latch that can be polled, listened to, or awaited from a
 * coroutine. Dispatch sets the flag (the generic versions also store the values), then runs and
 * clears the queued listeners. Any AddListener call after that point calls back at once with the
 * stored values. Await starts a coroutine through PPAdapters.Routines that yields each frame until
 * the flag is set, and Reset clears the flag so the instance can be dispatched again.
 */
using System.Collections;
using System.Linq;
using UnityEngine;
using PearlsPeril.Shared;

namespace Alsanor.Signals
{
	public class AwaitSignal
	{
		bool wasDispatched;
		System.Action listeners;

		public AwaitSignal()
		{}
		
		public AwaitSignal (PPSignal signal)
		{
			signal.AddListenerOnce (Dispatch);
		}

		public bool WasDispatched
		{
			get
			{
				return wasDispatched;
			}
		}

		/// <summary>
		/// A delegate that is already queued is not added twice; after dispatch the callback runs
		/// immediately instead of being queued.
		/// </summary>
		public void AddListener (System.Action callback)
		{
			if (wasDispatched)
			{
				callback();
			}
			else
			if (	null == listeners
			    || !listeners.GetInvocationList().Contains(callback))
			{
				listeners += callback;
			}
		}

		public static Coroutine WaitFor(PPSignal signal)
		{
			return new AwaitSignal (signal).Await ();
		}

		public void Dispatch ()
		{
			// The flag is set before listeners run, so a listener that calls AddListener is
			// invoked at once rather than queued into a list that is about to be cleared.
			wasDispatched = true;
			
			if (null != listeners)
			{
				listeners();
				// Clearing the list means each listener runs at most once, even if Dispatch is
				// called again.
				listeners = null;
			}
		}

		IEnumerator AwaitRoutine ()
		{
			while (!wasDispatched)
			{
				yield return null;
			}
		}

		/// <summary>
		/// Each call starts a separate coroutine; if the flag is already set, the loop body never
		/// runs.
		/// </summary>
		public Coroutine Await ()
		{
			return PPAdapters.Routines.StartCoroutine(AwaitRoutine(), null);
		}

		/// <summary>
		/// Only the flag is cleared. Listeners added before any dispatch stay queued, and the
		/// signal given to the constructor is not subscribed again.
		/// </summary>
		public void Reset ()
		{
			wasDispatched = false;
		}
	}

	public class AwaitSignal<T>
	{
		bool wasDispatched;
		System.Action<T> listeners;

		T dispatched;

		public AwaitSignal()
		{}
		
		public AwaitSignal (PPSignal<T> signal)
		{
			signal.AddListenerOnce (Dispatch);
		}

		public T Dispatched
		{
			get
			{
				return dispatched;
			}
		}

		public static Coroutine WaitFor(PPSignal<T> signal)
		{
			return new AwaitSignal<T> (signal).Await ();
		}

		public void AddListener (System.Action<T> callback)
		{
			if (wasDispatched)
			{
				callback(dispatched);
			}
			else
			if (	null == listeners
			    || !listeners.GetInvocationList().Contains(callback))
			{
				listeners += callback;
			}
		}

		public void Dispatch (T value)
		{
			dispatched = value;
			wasDispatched = true;
			
			if (null != listeners)
			{
				listeners(value);
				listeners = null;
			}
		}

		IEnumerator AwaitRoutine ()
		{
			while (!wasDispatched)
			{
				yield return null;
			}
		}

		public Coroutine Await ()
		{
			return PPAdapters.Routines.StartCoroutine(AwaitRoutine(), null);
		}

		/// <summary>
		/// Restoring the default value means Dispatched no longer returns the earlier value.
		/// </summary>
		public void Reset ()
		{
			dispatched = default(T);

			wasDispatched = false;
		}
	}

	public class AwaitSignal<T1, T2>
	{
		bool wasDispatched;
		System.Action<T1, T2> listeners;

		T1 dispatched1;
		T2 dispatched2;

		public AwaitSignal()
		{}
		
		public AwaitSignal (PPSignal<T1, T2> signal)
		{
			signal.AddListenerOnce (Dispatch);
		}

		public T1 Dispatched1
		{
			get
			{
				return dispatched1;
			}
		}

		public T2 Dispatched2
		{
			get
			{
				return dispatched2;
			}
		}

		public static Coroutine WaitFor(PPSignal<T1, T2> signal)
		{
			return new AwaitSignal<T1, T2> (signal).Await ();
		}

		public void AddListener (System.Action<T1, T2> callback)
		{
			if (wasDispatched)
			{
				callback(dispatched1, dispatched2);
			}
			else
			if (	null == listeners
			    || !listeners.GetInvocationList().Contains(callback))
			{
				listeners += callback;
			}
		}

		public void Dispatch (T1 val1, T2 val2)
		{
			dispatched1 = val1;
			dispatched2 = val2;
			wasDispatched = true;
			
			if (null != listeners)
			{
				listeners(val1, val2);
				listeners = null;
			}
		}

		IEnumerator AwaitRoutine ()
		{
			while (!wasDispatched)
			{
				yield return null;
			}
		}

		public Coroutine Await ()
		{
			return PPAdapters.Routines.StartCoroutine(AwaitRoutine(), null);
		}

		public void Reset ()
		{
			dispatched1 = default(T1);
			dispatched2 = default(T2);

			wasDispatched = false;
		}
	}

	/// <summary>
	/// The three-argument await: the coroutine from WaitFor ends on the first frame after the
	/// signal is dispatched.
	/// </summary>
	public class AwaitSignal<T1, T2, T3>
	{
		bool wasDispatched;

		public AwaitSignal (PPSignal<T1, T2, T3> signal)
		{
			signal.AddListenerOnce (Dispatch);
		}

		public static Coroutine WaitFor(PPSignal<T1, T2, T3> signal)
		{
			return new AwaitSignal<T1, T2, T3> (signal).Await ();
		}

		public void Dispatch (T1 val1, T2 val2, T3 val3)
		{
			wasDispatched = true;
		}

		IEnumerator AwaitRoutine ()
		{
			while (!wasDispatched)
			{
				yield return null;
			}
		}

		public Coroutine Await ()
		{
			return PPAdapters.Routines.StartCoroutine(AwaitRoutine(), null);
		}
	}
}
