using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Logging;
using Alsanor.Coroutines;
using Alsanor.Lambda.Control.Concurrent;
using Alsanor.MinMVC;
using PearlsPeril.Environment;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using static PearlsPeril.Shared.PPAdapters;
using UnityEngine;

namespace PearlsPeril.Backend
{
	/// <summary>
	/// Subclass this when implementing a service for backend communication.
	/// </summary>
	public abstract class AbstractBackendService
	{
		// run the coroutine that creates the request
		[Inject] public IWooroutineRunner wooroutineRunner;
		[Inject] public IEnvironment environment;
		[Inject] public IRequestSender requestSender;
		[Inject] public IPlayerPrefsService playerPrefsService;
		[Inject] public ISessionService sessionService;
		[Inject] public IPPTime ppTime;

		public const string DEVICE_ID = "device_id";
		public const string SESSION_ID = "session_id";
		public const string DATA = "data";
		public const string LEVEL = "level";
		public const string SIG = "sig";
		public const string EVENT = "event";
		public const string EVENT_HACK = "__eventHack__";

		public const string AB_TEST = "abtest";
		public const string AB_TEMPLATE = "{0}:{1}";
		public const string AB_SEP = "|";

		/// <summary>
		/// Calls the specified backend api endpoint and gives the result of the call back to caller.
		/// </summary>
		protected Wooroutine<RequestResponse> CallRoutine(
			string endPoint,
			BackendRequestAction backendRequestAction,
			object data = null,
			Dictionary<string, string> additionalFields = null,
			int timeOut = -1)
		{
			// The form is built synchronously before the request is created, so it uses the
			// session id current at call time.
			var formData = CreateForm(data, additionalFields);
			return requestSender.CreateRequestToEndpoint(endPoint, backendRequestAction, formData, timeOut);
		}

		/// <summary>
		/// Creates the form for backend call.
		/// </summary>
		private Dictionary<string, string> CreateForm(object data, Dictionary<string,string> additionalFields)
		{
			var sid = this.sessionService.SessionId;

			var form = new Dictionary<string, string>
			{
				{DEVICE_ID, sessionService.DeviceUId}
			};

			if (data != null)
			{
				var jsonStr = Json.ToJson(data);
				// Must rename after serializing, because the JSON holds the field's declared name.
				if (data is HOSceneFinishData) { // backend invents HO game specific request parameters
					jsonStr = jsonStr.Replace (AbstractBackendService.EVENT_HACK, AbstractBackendService.EVENT);
				}

				form[DATA] = jsonStr;
				// The signature covers the final JSON string, so nothing may change it after this
				// line.
				form[SIG] = SignatureProvider.GetDataSignature(jsonStr, sid);
			}

			// session id is part of the request parameters, which is useful during init
			if (!sid.IsNullOrEmpty())
			{
				form[SESSION_ID] = sid;
			}

			if (additionalFields != null)
			{
				foreach (KeyValuePair<string, string> additionalField in additionalFields)
				{
					// Extra fields can overwrite device_id, data, sig or session_id.
					form[additionalField.Key] = additionalField.Value;
				}
			}

			// Outside production, the debug A/B test overrides are sent as "key:value" pairs
			// joined by "|", e.g. "a:1|b:2".
			if (!this.environment.IsEnvironment("production"))
			{
				var abtests = this.playerPrefsService.Data.debugInfo.abtests;
				if (abtests.Count > 0)
				{
					var abTestList = abtests.Select(abtest => string.Format(AB_TEMPLATE, abtest.Key, abtest.Value));
					form[AB_TEST] = string.Join(AB_SEP, abTestList.ToArray());
				}
			}

			return form;
		}

		// helper methods for responses

		/// <summary>
		/// Checks if response string is what the provided strategy expects.
		/// </summary>
		/// <param name="routine">Routine.</param>
		/// <param name="strategy">Strategy.</param>
		internal Wooroutine<bool> CheckResponse(Wooroutine<RequestResponse> routine, ResponseCheckStrategy strategy = null)
		{
			strategy = strategy ?? BeResponseStrategy.defaultStrategy;
			return this.wooroutineRunner.StartWooroutine<bool>(CheckResponseRoutine(routine, strategy));
		}

		IEnumerator CheckResponseRoutine(Wooroutine<RequestResponse> routine, ResponseCheckStrategy strategy)
		{
			yield return routine;

			Exception exception = null;
			try
			{
				var responseString = routine.ReturnValue.response;
				this.CheckForMaintenance (responseString);

				if (!strategy.IsResponseValid (responseString))
				{
					// Only the text before the first colon becomes the error message.
					throw new Exception(responseString.Split(':')[0]);
				}
			}
			catch (Exception ex)
			{
				exception = ex;
			}

			if (exception != null)
			{
				// On failure this coroutine never finishes, so callers waiting on the result stay
				// suspended.
				yield return this.DispatchExceptionAndYieldForever(exception, routine);
			}

			yield return true;
		}

		// tries to handle any kind of request

		/// <summary>
		/// Handles any kind of response that might be given back by the backend service.
		/// routineResponseCallback: inside this call back you can safely handle the response.
		/// Exceptions thrown in the callback are dispatched; the request is retried as often as given by retries.
		/// </summary>
		protected IEnumerator GetRoutineResponseAndHandleExceptionsThrownInCallbackAction(
			Wooroutine<RequestResponse> routine,
			Action routineResponseCallback,
			int retries = 0)
		{
			Exception exception = null;

			// Loops while a retry restarted the routine; each failed callback uses up one retry.
			do
			{
				yield return routine;
				try
				{
					routineResponseCallback();
					// A later success clears an earlier failure, so only the final attempt's
					// outcome counts.
					exception = null;
				}
				catch (Exception ex)
				{
					exception = ex;
					if (retries > 0)
					{
						retries--;
						routine.Start();
					}
				}
			} while(!routine.Completed);

			if (exception != null)
			{
				yield return this.DispatchExceptionAndYieldForever(exception, routine);
			}
		}

		/// <summary>
		/// Checks the json response from backend and returns some type object
		/// </summary> 
		protected Wooroutine<T> CheckResponseTyped<T>(Wooroutine<RequestResponse> routine, int retries = 0) where T : class
		{
			var wooroutine = this.CheckResponseTypedRoutine<T>(routine, retries);
			return this.wooroutineRunner.StartWooroutine<T>(wooroutine);
		}

		IEnumerator CheckResponseTypedRoutine<T>(Wooroutine<RequestResponse> routine, int retries) where T : class
		{
			T response = null;
			yield return this.GetRoutineResponseAndHandleExceptionsThrownInCallbackAction (routine, () => {
				var responseString = routine.ReturnValue.response;
				// Maintenance is checked before parsing so that it surfaces as a
				// MaintenanceException rather than a parse error.
				this.CheckForMaintenance(responseString);
				response = Json.ToObject<T>(responseString);
			}, retries);

			yield return response;
		}


		/// <summary>
		/// Checks the response for the maintenance safe word and throws a MaintenanceException if it's
		/// a maintenance response.
		/// </summary>
		/// <param name="message">Response.</param>
		void CheckForMaintenance(string message)
		{
			// A null or empty response never counts as maintenance.
			var hasSafeWord = !string.IsNullOrEmpty(message) && message.ContainsIgnoreCase(MaintenanceException.SAFE_WORD);
			if (hasSafeWord)
			{
				throw new MaintenanceException();
			}
		}

		/// <summary>
		/// Dispatches the specified ex and yield forever.
		/// </summary>
		/// <param name="ex">Ex.</param>
		Coroutine DispatchExceptionAndYieldForever (Exception ex, Wooroutine<RequestResponse> routine)
		{
			return this.wooroutineRunner.StartCoroutine (this.DispatchExceptionAndYieldForeverRoutine(ex, routine));
		}

		IEnumerator DispatchExceptionAndYieldForeverRoutine (Exception ex, Wooroutine<RequestResponse> routine)
		{
			// we overwrite the exception data with additional debug data as long
			// as there is not another exception data set.
			if (!routine.HasError) {
				ex.Data ["response"] = routine.ReturnValue.response;
				ex.Data ["requestUrl"] = routine.ReturnValue.requestUrl;
				ex.Data ["requestFormData"] = routine.ReturnValue.requestFormData;
			}

			Async.DispatchException (ex);

			// hold there forever
			while (true)
			{
				yield return null;
			}
		}
	}

	internal static class BeResponseStrategy
	{
		public static ResponseCheckStrategy defaultStrategy = new DefaultResponseStrategy();
		public static ResponseCheckStrategy tournamentHoFinish = new TournamentHoFinishResponseStrategy();
	}

	internal abstract class ResponseCheckStrategy
	{
		public abstract bool IsResponseValid(string responseBody);
	}

	// strategy that checks for a specific response string
	internal class DefaultResponseStrategy : ResponseCheckStrategy
	{
		const string DEFAULT_RESPONSE = "true";

		public override bool IsResponseValid(string responseBody)
		{
			// A plain "true", compared without regard to case, is accepted; otherwise a JSON body
			// with success true is needed.
			bool isSuccess = string.Equals (responseBody, DEFAULT_RESPONSE, StringComparison.OrdinalIgnoreCase);

			if (!isSuccess) {
				try {
					var decodedResponse = Json.ToObject<BaseBackendResponse> (responseBody);
					isSuccess = decodedResponse.success;
				} catch {
					// Unparseable bodies count as failure instead of throwing.
					isSuccess = false;
				}
			}

			return isSuccess;
		}

		public class BaseBackendResponse
		{
			public bool success;
		}
	}
}
