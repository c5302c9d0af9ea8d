using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.ExceptionServices;
using UnityEngine;

namespace Alsanor.Coroutines
{
	/// <summary>
	/// A coroutine whose last yielded value is its result; a routine that ends by yielding
	/// another Wooroutine takes that one's result. Nested enumerators are stepped in place, so an
	/// exception anywhere in the chain ends it with HasError. Yielding a Wooroutine waits until it
	/// has completed.
	/// </summary>
	public class Wooroutine<T> : CustomYieldInstruction
	{
		private IEnumerator routine;
		private readonly MonoBehaviour driver;
		private Action<Wooroutine<T>> onComplete;
		private Coroutine coroutine;
		private T returnValue;

		public Wooroutine(IEnumerator routine, MonoBehaviour driver, Action<Wooroutine<T>> onComplete)
		{
			this.routine = routine;
			this.driver = driver;
			this.onComplete = onComplete;
		}

		public Wooroutine(T value)
		{
			returnValue = value;
			Started = true;
			Completed = true;
		}

		public bool Started { get; private set; }

		public bool Completed { get; private set; }

		public bool Canceled { get; private set; }

		public Exception Exception { get; private set; }

		/// <summary>
		/// When set, Start on a completed routine runs it again from the routine this returns.
		/// </summary>
		public Func<IEnumerator> Repeat { get; set; }

		public bool HasError
		{
			get { return Exception != null; }
		}

		/// <summary>
		/// Reading the result of a failed routine rethrows its exception.
		/// </summary>
		public T ReturnValue
		{
			get
			{
				if (HasError)
				{
					ExceptionDispatchInfo.Capture(Exception).Throw();
				}
				return returnValue;
			}
		}

		public override bool keepWaiting
		{
			get { return !Completed; }
		}

		/// <summary>
		/// A listener added after completion runs at once.
		/// </summary>
		public event Action<Wooroutine<T>> OnComplete
		{
			add
			{
				if (Completed)
				{
					value(this);
				}
				else
				{
					onComplete += value;
				}
			}
			remove { onComplete -= value; }
		}

		public Wooroutine<T> Start()
		{
			if (Completed && Repeat != null)
			{
				routine = Repeat();
				Started = Completed = false;
				Exception = null;
				returnValue = default(T);
			}
			if (!Started)
			{
				Started = true;
				coroutine = driver.StartCoroutine(Run());
			}
			return this;
		}

		/// <summary>
		/// Stops the routine where it is and marks it Canceled; it does not complete and sends no
		/// callback.
		/// </summary>
		public void Stop()
		{
			if (coroutine != null && !Completed)
			{
				driver.StopCoroutine(coroutine);
				coroutine = null;
				Canceled = true;
			}
		}

		public IEnumerator DispatchExceptionAndYieldForever(Action<Exception> dispatch)
		{
			dispatch(Exception);
			while (true)
			{
				yield return null;
			}
		}

		private IEnumerator Run()
		{
			Stack<IEnumerator> stack = null;
			IEnumerator enumerator = routine;
			object last = null;
			while (true)
			{
				try
				{
					if (!Coroutines.FlattenMoveNext(ref stack, ref enumerator))
					{
						break;
					}
				}
				catch (Exception e)
				{
					Exception = e;
					break;
				}
				last = enumerator.Current;
				yield return last;
			}
			var yielded = last as Wooroutine<T>;
			if (yielded != null)
			{
				Exception = Exception ?? yielded.Exception;
				last = yielded.returnValue;
			}
			if (last is T)
			{
				returnValue = (T)last;
			}
			Completed = true;
			coroutine = null;
			var callbacks = onComplete;
			onComplete = null;
			if (callbacks != null)
			{
				callbacks(this);
			}
		}
	}
}
