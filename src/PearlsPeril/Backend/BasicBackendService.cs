/*
 * Builds signed form requests for backend endpoints and turns their responses into checked
 * results. CallRoutine packs the payload through CreateForm and hands it to the request sender.
 * CheckResponse and CheckResponseTyped then start a runner routine that waits on that request and
 * checks for the maintenance marker. It then either validates the text with a strategy or parses
 * it into T, with optional retries. Any failure gets the request details attached and goes to
 * Async.DispatchException, and the waiting routine is then parked forever, so callers never resume
 * on a failed response.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using MinMVC;
using PearlsPeril.Environment;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.Lambda.Control.Concurrent;

namespace PearlsPeril.Backend
{
    /// <summary>
    /// Subclasses supply the endpoint calls; every injected service is dereferenced by the methods
    /// below, so injection must happen before any of them runs.
    /// </summary>
    public abstract class BasicBackendService
    {
        [Inject]
        public IWooroutineRunner wooroutineRunner;
        [Inject]
        public IEnvironment environment;
        [Inject] 
        public IRequestSender requestSender;
        [Inject]
        public IPlayerPrefsService playerPrefsService;
        [Inject]
        public ISessionService sessionService;
        [Inject]
        public IPPTime ppTime;

        public const string DEVICE_ID = "device_id";
        public const string SESSION_ID = "session_id";
        public const string DATA = "data";
        public const string LEVEL = "level";
        public const string SIG = "sig";
        public const string EVENT = "event";
        public const string EVENT_HACK = "__eventHack__"; //ugly but fast..
        public const string AB_TEST = "abtest";
        public const string AB_TEMPLATE = "{0}:{1}";
        public const string AB_SEP = "|";

        protected BasicBackendService() { }


        /// <summary>
        /// The form is built before the request routine is created, so session id and A/B test
        /// state are read at call time, not when the request is sent.
        /// </summary>
        protected Wooroutine<RequestResponse> CallRoutine(string endPoint, BackendRequestAction backendRequestAction, object data = null, Dictionary<string, string>additionalFields = null, int timeOut = -1)
        {

            Dictionary<string, string> form = CreateForm(data, additionalFields);
            return requestSender.CreateRequestToEndpoint(endPoint, backendRequestAction, form, timeOut);
        }

        /// <summary>
        /// additionalFields are applied after device_id, data, sig and session_id, so a caller key
        /// with the same name replaces them; abtest is written last and wins over an additional
        /// field of that name.
        /// </summary>
        private Dictionary<string, string> CreateForm(object data, Dictionary<string, string> additionalFields)
        {
            string sessionId = sessionService.SessionId;

            var form = new Dictionary<string, string>();
            form[DEVICE_ID] = sessionService.DeviceUId;

            if (data != null)
            {
                String dataJson = data.ToJson();
                if (data is HOSceneFinishData)
                {
                    // The placeholder key is renamed before the signature is computed, so sig
                    // matches the JSON that is actually sent.
                    dataJson = dataJson.Replace(EVENT_HACK, EVENT);
                }
                form[DATA] = dataJson;
                // The signature is taken even when the session id is null or empty; only the
                // session_id field itself is skipped below.
                form[SIG] = SignatureProvider.GetDataSignature(dataJson, sessionId);
            }

            if (!sessionId.IsNullOrEmpty())
            {
                form[SESSION_ID] = sessionId;
            }

            if (additionalFields != null)
            {
                foreach (var additionalField in additionalFields)
                {
                    form[additionalField.Key] = additionalField.Value;
                }
            }

            if (!environment.IsEnv("production"))
            {
                var abtests = playerPrefsService.Data.debugInfo.abtests;
                if (abtests.Count > 0)
                {
                    // Each pair becomes key:value and the pairs are joined with |, so entries a=1
                    // and b=2 are sent as abtest=a:1|b:2.
                    IEnumerable<string> abtestStrings = abtests.Select(
                        delegate(KeyValuePair<string, string> abtest)
                        {
                            return String.Format(AB_TEMPLATE, abtest.Key, abtest.Value);
                        });
                    form[AB_TEST] = String.Join(AB_SEP, abtestStrings.ToArray());
                }
            }

            return form;
        }

        internal Wooroutine<bool> CheckResponse(Wooroutine<RequestResponse> routine, ResponseCheckStrategy strategy = null)
        {
            // A null strategy falls back to the shared default validation.
            strategy = strategy ?? BeResponseStrategy.defaultStrategy;
            return wooroutineRunner.StartWooroutine<bool>(CheckResponseRoutine(routine, strategy));
        }

        private IEnumerator CheckResponseRoutine(Wooroutine<RequestResponse> routine, ResponseCheckStrategy strategy)
        {
            yield return routine;

            Exception ex = null;
            try
            {
                var response = routine.ReturnValue.response;
                CheckForMaintenance(response);

                if (!strategy.IsResponseValid(response))
                {
                    // The message is the response text up to its first colon, e.g. "denied:reason"
                    // gives "denied"; a response without a colon is used whole.
                    throw new Exception(response.Split(':')[0]);
                }
            }
            catch (Exception e)
            {
                ex = e;
            }

            if (ex != null)
            {
                // The dispatch coroutine never ends, so once an exception was caught this routine
                // stops here and the true below is never reached.
                yield return DispatchExceptionAndYieldForever(ex, routine);
            }

            // .. Or answer positively.
            yield return true;
        }

        protected IEnumerator GetRoutineResponseAndHandleExceptionsThrownInCallbackAction(Wooroutine<RequestResponse> routine, Action routineResponseCallback, int retries = 0)
        {
            Exception ex = null;

            do
            {
                // Waits for the current attempt, the first run or a restart, before the callback
                // reads its result.
                yield return routine;

                // try parsing response while still having retries left,
                // if parsing doesn't throw an exception skip retries and continue with execution
                try
                {
                    routineResponseCallback.Invoke();
                    ex = null;
                }
                catch (Exception e)
                {
                    // Only the first failure is kept in ex, and a later success clears it.
                    ex = ex ?? e;

                    if (retries > 0)
                    {
                        retries--;
                        // Restarting the request lets the loop wait on a new attempt; e.g. with
                        // retries 2, two failed parses followed by a good one end with ex cleared
                        // and nothing dispatched, while three failures dispatch the first
                        // exception.
                        routine.Start();
                    }
                }
            } while (!routine.Completed);

            // dispatch first exception which is thrown during retries if parsing still throws an exception
            if (ex != null)
            {
                yield return DispatchExceptionAndYieldForever(ex, routine);
            }
        }

        protected Wooroutine<T> CheckResponseTyped<T>(Wooroutine<RequestResponse> routine, int retries = 0) where T : class
        {
            IEnumerator enumerator = CheckResponseTypedRoutine<T>(routine, retries);
            return wooroutineRunner.StartWooroutine<T>(enumerator);
        }

        private IEnumerator CheckResponseTypedRoutine<T>(Wooroutine<RequestResponse> routine, int retries) where T : class
        {
            T response = null;

            // The callback writes into the captured local, so response holds a parsed value only
            // after a successful attempt; if every attempt fails the dispatch parks this routine
            // and the final yield never runs.
            yield return GetRoutineResponseAndHandleExceptionsThrownInCallbackAction(routine, () =>
            {
                string answer = routine.ReturnValue.response;
                CheckForMaintenance(answer);
                response = answer.ToObject<T>();
            }, retries);

            yield return response;
        }

        private void CheckForMaintenance(String message)
        {
            // The marker is matched case-insensitively anywhere in the text; a null or empty
            // message never counts as maintenance.
            bool maintenanceCheck = !message.IsNullOrEmpty() && message.ContainsIgnoreCase("theserverisdownandweareworkingonit");
            if (maintenanceCheck)
            {
                throw new MaintenanceException();
            }
        }

        private Coroutine DispatchExceptionAndYieldForever(Exception ex, Wooroutine<RequestResponse> routine)
        {
            return wooroutineRunner.StartCoroutine(DispatchExceptionAndYieldForeverRoutine(ex, routine));
        }

        private IEnumerator DispatchExceptionAndYieldForeverRoutine(Exception ex, Wooroutine<RequestResponse> routine)
        {
            // When the request itself errored its return value is not read, so only exceptions
            // from completed requests carry response, URL and form data.
            if (!routine.HasError)
            {
                ex.Data["response"] = routine.ReturnValue.response;
                ex.Data["requestUrl"] = routine.ReturnValue.requestUrl;
                ex.Data["requestFormData"] = routine.ReturnValue.requestFormData;
            }

            Async.DispatchException(ex);

            // Yielding null each frame keeps this coroutine alive for good, which is what holds
            // any routine that yielded on it.
            while (true)
            {
                yield return null;
            }
        }
    }
}
