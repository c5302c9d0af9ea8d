/*
 * Sends backend POST requests one at a time as coroutines and retries after network errors and
 * timeouts. CreateRequestToEndpoint starts a SendRequest routine and stores it as the current one,
 * and each new routine first waits for the one stored before it, so requests run in the order they
 * were created. SendRequest fills the endpoint placeholders, posts the form with a version header,
 * and loops until it stores a non-empty response or runs out of attempts. HTTP errors,
 * maintenance, empty bodies and exhausted retries throw exceptions that carry the form data and
 * the response code, and every attempt and error leaves an ErrorAnalytics breadcrumb.
 */
using PearlsPeril.Environment;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.Networking;
using Alsanor.Coroutines;
using Alsanor.Downloads;
using Alsanor.MinMVC;
using Alsanor.Services.ErrorAnalytics;
using System.Text.RegularExpressions;
using PearlsPeril.Logging;
using System.Linq;

namespace PearlsPeril.Backend
{
	public class UnityRequestSender : IRequestSender
	{
		[Inject]
		public IEnvironment environment;

		[Inject]
		public IWooroutineRunner wooroutineRunner;

		[Inject]
		public ISessionService sessionService;

        [Inject]
        public ILog log;

        /// <summary>
        /// A value of 2 allows up to three attempts, because retryAttemptsLeft counts 2, 1, 0. The
        /// waits before retries are RETRY_INTERVAL times the attempts already made, so 5 s and then
        /// 10 s. TIMEOUT is the default in seconds when a caller passes -1.
        /// </summary>
        private const int MAX_RETRY_ATTEMPTS = 2;
		private const int RETRY_INTERVAL = 5;
		private const int TIMEOUT = 10;

		/// <summary>
		/// SendRequest waits on the routine held here if it has not completed, so each request
		/// queues behind the one created most recently.
		/// </summary>
		private Wooroutine<RequestResponse> currentRequestRoutine = null;
		/// <summary>
		/// Pre-incremented, so the first id handed out is "1". It feeds both the [TRANSACTION_ID]
		/// placeholder and the retry rewrite in ReplaceUrlForRetry.
		/// </summary>
		private int transactionId;

		private string GetTransactionId() => (++transactionId).ToString();

		public Wooroutine<RequestResponse> CreateRequestToEndpoint(string endPoint, BackendRequestAction backendRequestAction, Dictionary<string, string> form = null, int timeoutInSeconds = -1)
		{
			var request = wooroutineRunner.StartWooroutine<RequestResponse>(SendRequest(endPoint, backendRequestAction, form, timeoutInSeconds));
			// A retry of the response check sends the request again, after the requests queued before it.
			request.Repeat = () => Coroutines.Yield(CreateRequestToEndpoint(endPoint, backendRequestAction, form, timeoutInSeconds));
			return currentRequestRoutine = request;
		}

		private IEnumerator SendRequest(string endPoint, BackendRequestAction backendRequestAction, Dictionary<string, string> form, int timeoutInSeconds)
		{
			if(currentRequestRoutine != null && !currentRequestRoutine.Completed)
			{
				var previousRequest = currentRequestRoutine;
				yield return previousRequest;
			}

			if (endPoint.Contains("[SESSION_ID_PLACEHOLDER]"))
			{
				endPoint = endPoint.Replace("[SESSION_ID_PLACEHOLDER]", sessionService.SessionId);
			}
			
			if (endPoint.Contains("[TRANSACTION_ID]"))
			{
				endPoint = endPoint.Replace("[TRANSACTION_ID]", GetTransactionId());
			}

			string url = environment.Config.backendUrl + endPoint;
			// An empty or missing form gets the single field empty=true, so the POST always
			// carries a body. A caller's empty dictionary gains this entry too.
			Dictionary<string, string> formData = form ?? new Dictionary<string, string>();
			if (formData.Count == 0)
			{
				formData["empty"] = "true";
			}
			timeoutInSeconds = (timeoutInSeconds == -1) ? TIMEOUT : timeoutInSeconds;

			int retryAttemptsLeft = MAX_RETRY_ATTEMPTS;
			// Built once, before any retry can rewrite url. Its form string is only used for
			// breadcrumbs and exception data, while the POST itself sends formData.
			var requestResponse = new RequestResponse(url, GetRequestData(formData));
			var webRequestInfo = WebRequestMonitor.GetWebRequestInfo(WebRequestInfoType.BackendCall, url);

			// The loop ends once a response is stored. Branches that set no response, such as a
			// 201 Read retry or a network error with attempts left, run again until
			// retryAttemptsLeft drops below zero.
			while (retryAttemptsLeft >= 0 && 
			       requestResponse.response.IsNullOrEmpty())
			{
				// The first pass sends at once. Later passes wait, then run a connection check
				// before sending.
				if (retryAttemptsLeft < MAX_RETRY_ATTEMPTS)
				{
					yield return new WaitForSeconds(RETRY_INTERVAL * (MAX_RETRY_ATTEMPTS - retryAttemptsLeft));
					var connectionCheck = PPDownloadService.ConnectionCheck();
					// ConnectionCheck may return a routine that is already running, so it is
					// started only if it has not been.
					if (!connectionCheck.Started)
					{
						connectionCheck.Start();
					}
					yield return connectionCheck;

					// A failed check uses up an attempt without sending anything and skips the
					// retryAttempts counter. On the last attempt it throws
					// WWWNotConnectedException with response code 0.
					if (connectionCheck.HasError || !connectionCheck.ReturnValue)
					{
						TrackRequestError(requestResponse, MAX_RETRY_ATTEMPTS - retryAttemptsLeft, "Connection Error");
						if (retryAttemptsLeft <= 0)
						{
							ThrowException(new WWWNotConnectedException(url, "No Connection"), null, requestResponse, 0);
						}
						retryAttemptsLeft--;
						continue;
					}
				}
				using (UnityWebRequest request = UnityWebRequest.Post(url, formData))
				{
					AddRequestHeaders(request);
					TrackRequest(requestResponse, MAX_RETRY_ATTEMPTS - retryAttemptsLeft);

					// Timing uses realtimeSinceStartup, so Time.timeScale does not change the
					// timeout. The loop polls once per frame.
					float startTime = Time.realtimeSinceStartup;
					request.Send();

					var isTimeout = false;
					while (!request.isDone)
					{
						float lastResponseTime = Time.realtimeSinceStartup;
						webRequestInfo.UpdateProgress(request);
						if (lastResponseTime - startTime > timeoutInSeconds)
						{
							isTimeout = true;
							log.Warn($"[UnityWebRequest] TIMEOUT ({startTime}/{lastResponseTime}) for call", request.url);
							webRequestInfo.timedOut = true;
							// The request is aborted and isTimeout set, so the network-error
							// branch below retries or throws WWWTimeoutException.
							request.Abort();
							break;
						}
						yield return null;
					}

					log.Trace("[UnityWebRequest] Http: ", request.responseCode, " for url \"", url, "\". Response body: ", request.downloadHandler.text);

					webRequestInfo.Update(request);

					// For Write, a 201 counts as success with the body "true". For Read with
					// attempts left, the URL is rewritten with a fresh transaction id and the loop
					// sends again. Otherwise a 201 throws WWWEmptyResultException. ReadAndWrite
					// skips this branch and reads the body like any other success.
					if (request.responseCode == 201 && backendRequestAction != BackendRequestAction.ReadAndWrite)
					{
						if (backendRequestAction == BackendRequestAction.Write)
						{
							requestResponse.response = "true";
						}
						else if (backendRequestAction == BackendRequestAction.Read &&
							retryAttemptsLeft > 0)
						{
							// Example: with transactionId at 3, "/a/3/b" becomes "/a/4/b".
							// endPoint itself is kept, so every retry rewrites from the same
							// endpoint, and url, not requestResponse, takes the new value.
							if (ReplaceUrlForRetry(endPoint, out string formattedUrl))
							{
								url = environment.Config.backendUrl + formattedUrl;
							}
							else
							{
								var exception = new WWWParseUrlException(request.url, endPoint);
								webRequestInfo.exceptionThrown = exception;
								ThrowException(exception, request, requestResponse, request.responseCode);
							}
						}
						else
						{
							var exception = new WWWEmptyResultException(request.url);
							webRequestInfo.exceptionThrown = exception;
							ThrowException(exception, request, requestResponse, request.responseCode);
						}
					}
					else if (request.responseCode >= 400)
					{
						// ThrowException never returns, so a 503 ends here with
						// MaintenanceException, and only other codes of 400 or more reach the
						// generic error.
						if (request.responseCode == 503 /* SERVICE_UNAVAILABLE_RESPONSE_CODE */)
						{
							var ex = new MaintenanceException();
							webRequestInfo.exceptionThrown = ex;
							ThrowException(ex, request, requestResponse, request.responseCode);
						}
						var exception = GetErrorException(request);
						webRequestInfo.exceptionThrown = exception;
						ThrowException(exception, request, requestResponse, request.responseCode);
					}
					else if (request.isNetworkError || isTimeout)
					{
						TrackRequestError(requestResponse, MAX_RETRY_ATTEMPTS - retryAttemptsLeft, $"Response code {request.responseCode} Message: {request.error}");
						if (retryAttemptsLeft <= 0)
						{
							var exception = !isTimeout
								? GetErrorException(request)
								: new WWWTimeoutException(request.url, request.downloadProgress);
							webRequestInfo.exceptionThrown = exception;
							ThrowException(exception, request, requestResponse, request.responseCode);
						}
					}
					else
					{
						// A non-empty body ends the loop. An empty one throws at once without
						// retrying.
						requestResponse.response = request.downloadHandler.text;
						if (requestResponse.response.IsNullOrEmpty())
						{
							TrackRequestError(requestResponse, MAX_RETRY_ATTEMPTS - retryAttemptsLeft, $"Response code {request.responseCode} Message: {request.error} Result: {requestResponse.response}");
							var exception = new WWWEmptyResultException(request.url);
							webRequestInfo.exceptionThrown = exception;
							ThrowException(exception, request, requestResponse, request.responseCode);
						}
					}
				}

				// Counts only attempts that actually sent a request.
				webRequestInfo.retryAttempts++;
				retryAttemptsLeft--;
			}
			yield return requestResponse;
		}
		
		private bool ReplaceUrlForRetry(string oldEndPoint, out string formattedUrl)
		{
			formattedUrl = null;
			if (!Regex.IsMatch(oldEndPoint, "/[0-9]*/"))
			{
				return false;
			}
			// The id is computed once, so every matching segment gets the same new id. The pattern
			// also matches "//" with no digits.
			formattedUrl = Regex.Replace(oldEndPoint, "/[0-9]*/", $"/{GetTransactionId()}/");
			return true;
		}
		
		/// <summary>
		/// Joins pairs as key=value with "&amp;" and no escaping, for example {a:1, b:2} gives
		/// "a=1&amp;b=2". The order follows the dictionary's enumeration.
		/// </summary>
		private string GetRequestData(Dictionary<string, string> formData)
		{
			if (formData == null)
			{
				return string.Empty;
			}

			var builder = new StringBuilder();
			var isFirstParameter = true;
			foreach (var data in formData)
			{
				if (!isFirstParameter)
				{
					builder.Append("&");
				}
				builder.Append(data.Key);
				builder.Append("=");
				builder.Append(data.Value);
				isFirstParameter = false;
			}
			return builder.ToString();
		}
		
		/// <summary>
		/// HTML responses are checked first, then a transport error string, and only then is the
		/// exception built from the body.
		/// </summary>
		private System.Exception GetErrorException(UnityWebRequest uWebRequest)
		{
			var url = uWebRequest.url;
			var error = uWebRequest.error;
			var result = uWebRequest.downloadHandler.text;

			if (CheckResponseForHtmlContentType(uWebRequest))
			{
				return new HtmlRespsonseException(result);
			}

			if (!error.IsNullOrEmpty())
			{
				return new WWWErrorException(url, error, result);
			}

			return WWWResultException.Create(url, result);
		}
		
		private bool CheckResponseForHtmlContentType(UnityWebRequest uWebRequest)
		{
			// A missing or empty Content-Type header counts as not HTML.
			if (uWebRequest == null || uWebRequest.GetResponseHeader("Content-Type").IsNullOrEmpty())
			{
				return false;
			}

			return uWebRequest.GetResponseHeader("Content-Type").Contains("text/html");
		}

		/// <summary>
		/// Attaches the form string and the response code to Exception.Data before throwing, so the
		/// code after each call in SendRequest does not run.
		/// </summary>
		private void ThrowException(Exception exception, UnityWebRequest request, RequestResponse requestResponse, long responseCode)
		{
			exception.Data["requestFormData"] = requestResponse.requestFormData;
			exception.Data["responseCode"] = responseCode;
			throw exception;
		}

		private void AddRequestHeaders(UnityWebRequest uWebRequest)
		{
			// Gives headers such as "ppkindle-v<version>" or "ppandroid-v<version>".
			var applicationName = environment.Config.IsAndroidAmazon ? "ppkindle" : "ppandroid";
			uWebRequest.SetRequestHeader("X-PP-Version", $"{applicationName}-v{BuildVersion.Instance}");
		}

		private void TrackRequest(RequestResponse requestResponse, int attempt)
		{
			var builder = new StringBuilder();
			builder.Append("[UnityRequestSender] url: ").Append(requestResponse.requestUrl);
			if (requestResponse.requestFormData != null)
			{
				builder.Append(" || data: ").Append(requestResponse.requestFormData);
			}
			// The attempt count is zero-based, so it is shown plus one, making the first try "#1".
			builder.Append(" || attempt #").Append(attempt + 1);
			ErrorAnalytics.AddBreadcrumb(builder.ToString());
		}

		private void TrackRequestError(RequestResponse requestResponse, int attempt, string error)
		{
			var builder = string.Format("[UnityRequestSender] url: {0} || attempt #{1} || error: {2}", requestResponse.requestUrl, attempt + 1, error);
			ErrorAnalytics.AddBreadcrumb(builder);
		}

		/// <summary>
		/// Clean up the active routine
		/// </summary>
		[Cleanup]
		public void Cleanup()
		{
			if(currentRequestRoutine != null)
			{
                currentRequestRoutine.Stop();
			}
		}
    }
} // end of namespace
