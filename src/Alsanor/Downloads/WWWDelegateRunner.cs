using System;
using UnityEngine;
using Alsanor.Coroutines;

namespace Alsanor.Downloads 
{
	/// <summary>
	/// A generic www delegate runner you can use quickly.
	/// </summary>
	public class WWWDelegateRunner<T> : WWWRunner<T>
	where T : class 
	{
		Func<int, WWW> getWWW;
		Func<WWW, T> getResult;
		int maxAttempts;
		int timeoutInSeconds;

		public WWWDelegateRunner(
			Func<int, WWW> getWWW,
			Func<WWW, T> getResult,
			int maxAttempts,
			int timeoutInSeconds,
			Func<Wooroutine<bool>> connectionCheck
		)
		{
			this.getWWW = getWWW;
			this.getResult = getResult;
			this.maxAttempts = maxAttempts;
			this.timeoutInSeconds = timeoutInSeconds;
			this.ConnectionCheck = connectionCheck;
		}

		protected override int MaxAttempts {
			get {
				return maxAttempts;
			}
		}

		protected override int TimeoutInSeconds {
			get {
				return timeoutInSeconds;
			}
		}

		protected override WWW GetWWW(int attempts)
		{
			return getWWW(attempts);
		}

		protected override T GetResult(WWW www)
		{
			return getResult(www);
		}

		protected override void HandleOnComplete(Wooroutine<T> loadRoutine)
		{
			// nothing to do here.
		}

		/// <summary>
		/// The defaults give one attempt, a ten-second stall timeout and no connection check, so
		/// any retries wait 5 * attempts seconds instead.
		/// </summary>
		public static Wooroutine<T> Request(
			Func<int, WWW> getWWW,
			Func<WWW, T> getResult,
			int maxAttempts = 1,
			int timeoutInSeconds  = 10,
			Func<Wooroutine<bool>> connectionCheck = null
		)
		{
			return new WWWDelegateRunner<T>(getWWW, getResult, maxAttempts, timeoutInSeconds, connectionCheck).DoRequest();
		}
	}
}
