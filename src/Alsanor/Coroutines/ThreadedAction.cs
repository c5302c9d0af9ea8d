/*
 * Runs a function on a new background thread as soon as it is constructed, storing its result or
 * exception and then setting a done flag. Callers poll Completed, read Result, or iterate
 * WaitForComplete in a coroutine, which rethrows any captured exception.
 */
using System;
using System.Collections;
using System.Threading;

namespace Alsanor.Coroutines
{

	public class ThreadedAction<T>
	{

		public ThreadedAction(Func<T> action)
		{
			var thread = new Thread(() =>
			{
				try
				{
					result = action.Invoke();
				}
				catch (Exception e)
				{
					error = e;
				}
				isDone = true;
			});

			thread.Start();
		}

		public Exception Error
		{ get { return error; } }

		Exception error;


		public T Result
		{
			get
			{
				if (!Completed)
					throw new Exception(typeof(ThreadedAction<T>).FullName + " did not complete.");
				if (error != null)
					throw error;
				else
					return result;
			}
		}

		T result;

		public bool Completed
		{ get { return isDone; } }

		bool isDone;

		public IEnumerator WaitForComplete()
		{
			while (!isDone)
			{
				yield return null;
			}
			if (error != null)
				throw error;
			// The result is the final value yielded, after one null per frame spent waiting.
			yield return result;
		}

	}

}
