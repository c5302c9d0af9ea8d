/*
 * Lets any iterator start itself by forwarding to the static WooroutineRunner, so callers need no
 * runner reference.
 */
using System.Collections;
using UnityEngine;

namespace Alsanor.Coroutines
{
	public static class IEnumeratorExtensions
	{
		public static Wooroutine<T> StartWooroutine<T>(this IEnumerator routine)
		{
			return WooroutineRunner.StartWooroutine<T>(routine);
		}

		public static Coroutine StartCoroutine(this IEnumerator routine)
		{
			return WooroutineRunner.StartCoroutine(routine);
		}
	}
}
