using System;
using System.Collections;
using UnityEngine;

namespace Alsanor.Coroutines
{
	/// <summary>
	/// Runs routines on the shared CoroutineRunner. Callers use it statically or, through
	/// IWooroutineRunner, as an instance that can be injected and swapped.
	/// </summary>
	public class WooroutineRunner : IWooroutineRunner
	{
		public static Wooroutine<T> StartWooroutine<T>(IEnumerator routine, Action<Wooroutine<T>> onComplete = null)
		{
			return CoroutineRunner.Instance.StartWooroutine(routine, onComplete);
		}

		public static Coroutine StartCoroutine(IEnumerator routine, Action onComplete = null)
		{
			return CoroutineRunner.Instance.StartCoroutine(onComplete == null ? routine : Coroutines.OnComplete(routine, onComplete));
		}

		public static void StopCoroutine(Coroutine coroutine)
		{
			if (coroutine != null)
			{
				CoroutineRunner.Instance.StopCoroutine(coroutine);
			}
		}

		/// <summary>
		/// The function runs on a worker thread; the result is picked up on the frame loop.
		/// </summary>
		public static Wooroutine<T> StartWooroutineThread<T>(Func<T> action)
		{
			return CoroutineRunner.Instance.StartWooroutineThread(action);
		}

		Wooroutine<T> IWooroutineRunner.StartWooroutine<T>(IEnumerator routine, Action<Wooroutine<T>> onComplete)
		{
			return StartWooroutine(routine, onComplete);
		}

		Coroutine IWooroutineRunner.StartCoroutine(IEnumerator routine, Action onComplete)
		{
			return StartCoroutine(routine, onComplete);
		}

		void IWooroutineRunner.StopCoroutine(Coroutine coroutine)
		{
			StopCoroutine(coroutine);
		}

		Wooroutine<T> IWooroutineRunner.StartWooroutineThread<T>(Func<T> action)
		{
			return StartWooroutineThread(action);
		}

		/// <summary>
		/// Stops every routine, so none of them calls back into a game that is being reset.
		/// </summary>
		void IWooroutineRunner.PrepareForReset()
		{
			CoroutineRunner.Instance.StopAllCoroutines();
		}
	}
}
