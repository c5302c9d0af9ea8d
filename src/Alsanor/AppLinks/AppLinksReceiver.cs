/*
 * Receives link data as a string, passes it to the subscribed callback, then sends an "ige"
 * tracking event built from the link's query string. QueryParameters reads the string as an
 * absolute URI and splits the query into name/value pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Alsanor.AppLinks
{
    internal class AppLinksReceiver : MonoBehaviour
    {
        /// <summary>
        /// Starts as an empty handler, so OnReceive can be invoked with no subscriber and no null
        /// check.
        /// </summary>
        public Action<string> OnReceive = (_) => { };

        public void OnReceiveData(string data)
        {
            // The callback runs before tracking, so an exception thrown in the callback means no
            // tracking event is sent.
            OnReceive(data);
            
            Alsanor.Services.Tracking.Tracking.Track("ige", QueryParameters(data));
        }

        Dictionary<string, object> QueryParameters(string data)
        {
            var queryKVPs = new Dictionary<string, object>();

            // The Uri constructor throws a UriFormatException for relative or malformed strings.
            Uri uri = new Uri(data);

            if (uri != null && uri.Query != null)
            {
                foreach (string uriPair in uri.Query.Split('&'))
                {
                    string[] uriPairValues = uriPair.Split('=');

                    // A part with no '=' or with more than one '=' is skipped. Values are not
                    // URL-decoded.
                    if (uriPairValues.Length == 2)
                    {
                        string paramName = uriPairValues[0].Trim();
                        string paramValue = uriPairValues[1].Trim();

                        // safety in case we have `?` as a part of the first parameter
                        if (paramName.StartsWith("?"))
                        {
                            paramName = paramName.Substring(1);
                        }

                        // If a name appears more than once, the last value wins.
                        queryKVPs[paramName] = paramValue;
                    }
                }
            }

            return queryKVPs;
        }
    }
}
