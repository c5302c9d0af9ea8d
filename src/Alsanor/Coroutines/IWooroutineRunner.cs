/*
 * Contract for starting iterators as plain coroutines or as Wooroutines with a typed result,
 * optionally with a completion callback.
 */
using System;
using System.Collections;
using UnityEngine;

namespace Alsanor.Coroutines
{
	public interface IWooroutineRunner
	{
		Wooroutine<T> StartWooroutine<T>(IEnumerator routine, Action<Wooroutine<T>> onComplete = null);
		Coroutine StartCoroutine(IEnumerator routine, Action onComplete = null);
		void StopCoroutine(Coroutine coroutine);
		Wooroutine<T> StartWooroutineThread<T>(Func<T> action);
		void PrepareForReset();
	}
}
