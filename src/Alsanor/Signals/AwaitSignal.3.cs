using System.Collections;
using UnityEngine;
using PearlsPeril.Shared;

namespace Alsanor.Signals
{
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
