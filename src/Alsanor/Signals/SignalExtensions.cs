/*
 * These extensions let a caller subscribe or unsubscribe a callback with a single call chosen by a
 * flag, for each signal arity. They also expose a wait on the PPSignal types as a Unity Coroutine
 * by delegating to AwaitSignal.
 */
using System;
using UnityEngine;

namespace Alsanor.Signals
{
	public static class SignalExtensions
	{
		public static void ManageListener(this Signal signal, Action callback, bool addListener)
		{
			// True adds the callback and false removes it, so subscribe and unsubscribe code can
			// share one call. Because Signal ignores duplicate adds and unknown removes, repeating
			// a call with the same flag is harmless.
			if (addListener)
			{
				signal.AddListener(callback);
			}
			else
			{
				signal.RemoveListener(callback);
			}
		}
		public static void ManageListener<T0>(this Signal<T0> signal, Action<T0> callback, bool addListener)
		{
			if (addListener)
			{
				signal.AddListener(callback);
			}
			else
			{
				signal.RemoveListener(callback);
			}
		}
		public static void ManageListener<T0, T1>(this Signal<T0, T1> signal, Action<T0, T1> callback, bool addListener)
		{
			if (addListener)
			{
				signal.AddListener(callback);
			}
			else
			{
				signal.RemoveListener(callback);
			}
		}

		public static void ManageListener<T0, T1, T2>(this Signal<T0, T1, T2> signal, Action<T0, T1, T2> callback, bool addListener)
		{
			if (addListener)
			{
				signal.AddListener(callback);
			}
			else
			{
				signal.RemoveListener(callback);
			}
		}

		/// <summary>
		/// Returns whatever AwaitSignal.WaitFor produces for this signal, and the waiting itself
		/// happens there.
		/// </summary>
		public static Coroutine Await(this PPSignal signal)
		{
			return AwaitSignal.WaitFor(signal);
		}
		
		public static Coroutine Await<T>(this PPSignal<T> signal)
		{
			return AwaitSignal<T>.WaitFor(signal);
		}
		
		public static Coroutine Await<T1, T2>(this PPSignal<T1, T2> signal)
		{
			return AwaitSignal<T1, T2>.WaitFor(signal);
		}
		
		public static Coroutine Await<T1, T2, T3>(this PPSignal<T1, T2, T3> signal)
		{
			return AwaitSignal<T1, T2, T3>.WaitFor(signal);
		}
	}
}
