using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Alsanor.Coroutines
{
	public static class Coroutines
	{
		public static IEnumerator Empty()
		{
			yield break;
		}

		public static IEnumerator Yield(object value)
		{
			yield return value;
		}

		public static IEnumerator OnComplete(IEnumerator routine, Action onComplete)
		{
			return new YieldWithPostActionOperation(routine, onComplete);
		}

		/// <summary>
		/// Steps the chain one value further. A yielded enumerator is entered in place and the one
		/// that yielded it waits on the stack; a finished enumerator hands back to the one beneath
		/// it. Custom yield instructions are values, left for the frame loop to wait on. After
		/// true, enumerator is the one whose Current is the new value.
		/// </summary>
		public static bool FlattenMoveNext(ref Stack<IEnumerator> stack, ref IEnumerator enumerator)
		{
			while (true)
			{
				if (enumerator.MoveNext())
				{
					var nested = enumerator.Current as IEnumerator;
					if (nested == null || nested is CustomYieldInstruction)
					{
						return true;
					}
					if (stack == null)
					{
						stack = new Stack<IEnumerator>();
					}
					stack.Push(enumerator);
					enumerator = nested;
				}
				else if (stack != null && stack.Count > 0)
				{
					enumerator = stack.Pop();
				}
				else
				{
					return false;
				}
			}
		}
	}
}
