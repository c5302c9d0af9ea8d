/*
 * Runs a WWW download as a coroutine with retries, a stall timeout and optional connection checks,
 * while subclasses supply GetWWW and GetResult. DoRequest starts RequestRoutine on Handler. Each
 * attempt creates or reuses a WWW, polls UpdateProgress every frame, turns the WWW into a result
 * or an exception in GetResultAndError, and hands it to Handler.Dispose. Failures are thrown from
 * the routine rather than returned as a null result.
 */
using UnityEngine;
using System;
using System.Linq;
using System.Collections;
using System.Collections.Generic;
using Alsanor.Coroutines;
using Alsanor.Downloads;

namespace Alsanor.Downloads {
	/// <summary>
	/// Allows you to make http requests.
	/// 
	/// You have to create subclasses from this class
	/// to handle the different types of requests.
	/// Since this is used internally as Coroutine,
	/// errors should be handled as Coroutine exceptions 
	/// and not by result.
	/// </summary>
	public abstract class WWWRunner<T> : BaseWWWRunner
	where T : class
	{	
		private Action<float> onProgressCallback;
		protected float progress;
		private float lastProgressTime;
		protected int attempts;
		protected PearlsPeril.WebRequestInfo webRequestInfo;

		public event Action<float> onProgress
		{ 
			add { onProgressCallback += value; }
			remove { onProgressCallback -= value; }
		}

		protected abstract WWW GetWWW(int attempts);

		public Func<Wooroutine<bool>> ConnectionCheck { get; set; }

		bool HasConnectionCheck {
			get {
				return ConnectionCheck != null;
			}
		}

		protected virtual int TimeoutInSeconds {
			get {
				return 10;
			}
		}

		bool HasTimeout {
			get {
				return TimeoutInSeconds > 0;
			}
		}

		/// <summary>
		/// The timeout counts from the last rise in progress, not from the start. With
		/// TimeoutInSeconds 10 and progress stuck at 0.4 since time 3, it is reached at time 13. A
		/// value of 0 or less disables it.
		/// </summary>
		bool TimeoutReached {
			get {
				return HasTimeout && TimeTillTimeout <= 0;	
			}
		}

		float TimeTillTimeout {
			get {
				return TimeoutInSeconds - TimeSinceLastProgress;
			}
		}

		float TimeSinceLastProgress {
			get {
				return Time.time - lastProgressTime;
			}
		}

		protected virtual int MaxAttempts {
			get {
				return 1;
			}
		}

		protected virtual bool WaitForCaching {
			get {
				return false;
			}
		}

		protected abstract T GetResult(WWW www);

		public virtual Wooroutine<T> DoRequest()
		{
			return Handler.StartWooroutine<T>(RequestRoutine(), HandleOnComplete);
		}

		protected abstract void HandleOnComplete(Wooroutine<T> requestRoutine);

		private IEnumerator RequestRoutine()
		{
			if (WaitForCaching)
			{
				while (!Caching.ready)
				{
					yield return null;
				}
			}

			webRequestInfo = PearlsPeril.WebRequestMonitor.GetWebRequestInfo(PearlsPeril.WebRequestInfoType.Asset);
			Exception error = null;
			T result = null;
			string url = null;

			// Loops until a result is set, a non-connection error is recorded, or MaxAttempts
			// attempts are used up; with MaxAttempts 0 the loop never runs and the routine yields
			// null.
			while (result == null && NoneOrConnectionError(error) && HasAttemptToGive(attempts))
			{
				// Retries first confirm connectivity; without a check they back off 5 s, 10 s, 15
				// s for attempts 1, 2, 3.
				if (attempts > 0)
				{
					if (HasConnectionCheck)
					{
						var checkConnection = ConnectionCheck();
						if (!checkConnection.Started)
						{
							checkConnection.Start();
						}
						yield return checkConnection;
						
						if (checkConnection.HasError || !checkConnection.ReturnValue)
						{
							error = new WWWNotConnectedException(url, WWWNotConnectedException.NO_CONNECTION);
							break;
						}
					}
					else
					{
						yield return new WaitForSeconds(5 * attempts);
					}
				}
				
				// Resetting the stall clock here keeps the connection check or back-off wait from
				// counting toward this attempt's timeout.
				lastProgressTime = Time.time;
				progress = 0f;

				// url is null on the first attempt, so only retries can take back a WWW with the
				// same url that is still queued for disposal.
				var www = GetWWWInternal(url);
				webRequestInfo.url = www.url;
				url = www.url;
				while (UpdateProgress(www))
				{
					webRequestInfo.UpdateProgress(www);
					yield return null;			
				}

				var resultAndError = GetResultAndError(www);
				result = resultAndError.result;
				error = resultAndError.error;
				webRequestInfo.Update(www, error, TimeoutReached);
				
				// The WWW is handed off after every attempt, finished or not; Handler disposes it
				// now if it is done, or later from its queue.
				Handler.Dispose(www, error != null);
			}


			if (error != null)
			{
				// Without a ConnectionCheck, connection failures found in the error text are
				// rethrown as WWWNotConnectedException, so callers see one exception type for lost
				// connectivity.
				if (!HasConnectionCheck && WWWUtils.IsConnectionIssue(error.Message))
				{
					error = new WWWNotConnectedException(url, WWWNotConnectedException.NO_CONNECTION);
				}
				throw error;
			}

			yield return result;
		}

		private WWW GetWWWInternal(string url)
		{
			WWW www = null;
			if (url != null)
			{
				www = Handler.TryGetOldWWWIfNotAlreadyDisposed(url);
			}

			if (www == null)
			{
				www = GetWWW(attempts);
			}

			www.threadPriority = UnityEngine.ThreadPriority.BelowNormal;
			attempts++;
			webRequestInfo.retryAttempts++;
			Handler.UpdateGameObjectName(1);
			return www;
		}

		/// <summary>
		/// Returns true while polling should go on. It stops on a WWW error, on completion or on a
		/// reached timeout, and raises onProgress only when progress rises.
		/// </summary>
		private bool UpdateProgress(WWW www)
		{
			if (string.IsNullOrEmpty(www.error))
			{
				if (www.progress > progress)
				{
					lastProgressTime = Time.time;
					progress = www.progress;
					if (onProgressCallback != null)
					{
						onProgressCallback(progress);
					}
				}

				if (www.isDone)
				{
					return false;
				}

				if (TimeoutReached)
				{
					return false;
				}

				return !www.isDone;
			}
			return false;
		}

		protected virtual ResultAndError GetResultAndError(WWW www)
		{
			ResultAndError resultAndError;
			resultAndError.result = null;
			resultAndError.error = null;

			try
			{
				if (www.isDone)
				{
					try
					{
						resultAndError.result = GetResult(www);
					}
					catch (Exception resultException)
					{
						throw new WWWGetResultException(www.url, typeof(T), resultException);
					}
				}
				else
				{
					throw new WWWTimeoutException(www.url, www.progress);
				}

				if (!string.IsNullOrEmpty(www.error))
				{
					throw new WWWErrorException(www.url, www.error, resultAndError.result);
				}

				if (resultAndError.result == null)
				{
					throw new WWWEmptyResultException(www.url);
				}
			}
			catch (Exception exception)
			{
				// Exceptions are kept only on the final attempt. Earlier ones are dropped, which
				// leaves error null so the loop tries again while result is still null.
				if (attempts >= MaxAttempts)
				{
					resultAndError.error = exception;
				}
			}

			return resultAndError;
		}

		private bool HasAttemptToGive(int attempts)
		{
			return attempts < MaxAttempts;
		}

		private bool NoneOrConnectionError(Exception error)
		{
			return error == null || WWWUtils.IsConnectionIssue(error.Message);
		}

		protected struct ResultAndError 
		{
			public T result;
			public Exception error;
		}
	}
}
