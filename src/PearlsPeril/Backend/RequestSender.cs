/*
 * Sends HTTP POST requests to the backend through Unity's WWW, running each as a Wooroutine that
 * yields a RequestResponse. CreateRequestToEndpoint prefixes the configured backend URL and passes
 * the request to CreatePostRequest, which starts SendRequest and stores the routine in the shared
 * request field. SendRequest first waits for the previous unfinished routine, then fills in a
 * transaction-ID placeholder and lets WWWDelegateRunner retry GetWWW up to three times. On
 * failure, the exception is given the form data and the server's error text, then rethrown.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MinMVC;
using PearlsPeril.Environment;
using UnityEngine;
using UnityAlsanorDebug;
using Alsanor.Coroutines;
using Alsanor.Downloads;
using Alsanor.LitJSON;
using Alsanor.Services.ErrorAnalytics;

namespace PearlsPeril.Backend
{
    public class RequestSender : IRequestSender
    {
        [Inject]
        public EnvironmentModel environment;

        /// <summary>
        /// Most recently started request; SendRequest waits for it while it is still running, so
        /// requests are processed one after another.
        /// </summary>
        private Wooroutine<RequestResponse> request;

        public RequestSender()
        {

        }

        public Wooroutine<RequestResponse> CreateRequestToEndpoint(string endPoint, BackendRequestAction backendRequestAction, WWWForm form = null, int timeoutInSeconds = -1)
        {
            return CreatePostRequest(environment.Config.backendUrl + endPoint, form, timeoutInSeconds);
        }

        public Wooroutine<RequestResponse> CreatePostRequest(string url, WWWForm form = null, int timeoutInSeconds = -1)
        {
            request = WooroutineRunner.StartWooroutine<RequestResponse>(SendRequest(url, form, true, timeoutInSeconds));
            return request;
        }

        private IEnumerator SendRequest(string url, WWWForm wwwForm, bool usePost, int timeoutInSeconds)
        {
            if (request != null && !request.Completed)
            {
                var previousRequest = request;
                yield return previousRequest;
            }

            // The literal [TRANSACTION_ID] token is replaced at send time, after any earlier
            // request has finished.
            if (url.Contains("[TRANSACTION_ID]"))
            {
                url = url.Replace("[TRANSACTION_ID]", Endpoints.GetTransactionId());
            }
            RequestResponse requestResponse = new RequestResponse(url, GetRequestData(wwwForm));

            // The lambda builds a fresh WWW and breadcrumb for every attempt, with attempts
            // numbered from 0; a timeout of -1 is passed through unchanged.
            var woo = WWWDelegateRunner<string>.Request((int attempt) => GetWWW(requestResponse, wwwForm, usePost, attempt), GetResult, maxAttempts: 3, timeout: timeoutInSeconds, connectionCheck: Shared.DownloadService.ConnectionCheck);
            yield return woo;

            if(woo.HasError)
            {
                ThrowException(woo.Exception, requestResponse);
            }

            requestResponse.response = woo.ReturnValue;
            yield return requestResponse;
        }

        private WWW GetWWW(RequestResponse requestResponse, WWWForm wwwForm, bool usePost, int attempt)
        {
            Dictionary<string, string> headers = CreateRequestHeader(wwwForm);

            byte[] wwwFormData = null;
            if (wwwForm != null)
            {
                wwwFormData = wwwForm.data;
            }
            else if (usePost)
            {
                // WWW sends a GET when given null data, so a POST without a form still gets a
                // one-byte body.
                wwwFormData = new byte[1];
            }

            TrackRequest(requestResponse, attempt);
            return new WWW(requestResponse.requestUrl, wwwFormData, headers);
        }

        private void TrackRequest(RequestResponse requestResponse, int attempt)
        {
            StringBuilder error = new StringBuilder();
            error.Append("[RequestSender] url: ").Append(requestResponse.requestUrl);
            if (requestResponse.requestFormData != null)
                error.Append(" || data: ").Append(requestResponse.requestFormData);

            error.Append(" || attempt #").Append(attempt + 1); // starts at 0
            ErrorAnalytics.AddBreadcrumb(error.ToString());
        }

        private string GetResult(WWW www)
        {   
            // An empty body is reported as null rather than as an empty string.
            return String.IsNullOrEmpty(www.text) ? null : www.text;
        }

        private Dictionary<string, string> CreateRequestHeader(WWWForm form)
        {
            Dictionary<string, string> headers;
            if (form == null)
            {
                headers = new Dictionary<string, string>();
            }
            else
            {
                headers = form.headers;
            }

            string game = "ppandroid";
            // Overwrites any User-Agent already in the form's header dictionary; the result is
            // ppandroid-v followed by the build version.
            headers["User-Agent"] = String.Format("{0}-v{1}", game, BuildVersion.Instance);
            return headers;
        }

        private string GetRequestData(WWWForm wwwForm)
        {
            string requestData = null;
            if (wwwForm != null)
            {
                try
                {
                    requestData = Encoding.UTF8.GetString(wwwForm.data);
                }
                catch
                {
                    // Here the text only feeds breadcrumbs and exception data, so a decoding
                    // failure becomes a marker text instead of stopping the request.
                    requestData = "Could not parse data to string";
                }
            }
            return requestData;
        }

        private void ThrowException(Exception ex, RequestResponse requestResponse)
        {
            ex.Data["requestFormData"] = requestResponse.requestFormData;
            if(ex is WWWException)
            {
                WWWException wEx = (WWWException)ex;
                if (wEx.result != null)
                {
                    string resultText = wEx.result.ToString();
                    try
                    {
                        // If the body is a JSON object with a text field, that text is used;
                        // otherwise the empty catch keeps the raw body.
                        resultText = JsonMapper.ToObject<RequestErrorMessage>(resultText).text;
                    }
                    catch
                    {
                    }
                    // Keeps only the part before the first colon, so a body of "AUTH: expired"
                    // sets error to "AUTH".
                    wEx.error = resultText.Split(':')[0];
                }
            }
            throw ex;
        }
    }

    class RequestErrorMessage
    {
        public int status;
        public string text;
    }
}
