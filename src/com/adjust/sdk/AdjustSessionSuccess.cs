/*
 * Holds the result of a successful session, built from either a string map or a JSON string. Both
 * constructors copy Adid, Message and Timestamp through AdjustUtils helpers. The embedded response
 * becomes a dictionary only when it parses to a JSON object. Unlike the event and failure results,
 * it has no event token or retry flag.
 */
using System;
using System.Collections.Generic;

namespace com.adjust.sdk
{
    public class AdjustSessionSuccess
    {
        public string Adid { get; set; }
        public string Message { get; set; }
        public string Timestamp { get; set; }
        /// <summary>
        /// Null until a response object has been parsed in.
        /// </summary>
        public Dictionary<string, object> JsonResponse { get; set; }

        public AdjustSessionSuccess() { }
        /// <summary>
        /// A null map returns at once, leaving every property null.
        /// </summary>
        public AdjustSessionSuccess(Dictionary<String, String> sessionSuccessDataMap)
        {
            if (sessionSuccessDataMap == null)
            {
                return;
            }
            this.Adid = AdjustUtils.TryGetValue(sessionSuccessDataMap, AdjustUtils.KeyAdid);
            this.Message = AdjustUtils.TryGetValue(sessionSuccessDataMap, AdjustUtils.KeyMessage);
            this.Timestamp = AdjustUtils.TryGetValue(sessionSuccessDataMap, AdjustUtils.KeyTimestamp);
            var jsonResponseString = AdjustUtils.TryGetValue(sessionSuccessDataMap, AdjustUtils.KeyJsonResponse);
            // The response is a nested JSON string inside the map, so it needs its own parse.
            JSONNode jsonNode = JSON.Parse(jsonResponseString);
            // An unparsable or non-object response leaves JsonResponse null while the plain fields
            // stay set.
            if (jsonNode != null && jsonNode.AsObject != null)
            {
                this.JsonResponse = new Dictionary<String, object>();
                AdjustUtils.WriteJsonResponseDictionary(jsonNode.AsObject, this.JsonResponse);
            }
        }

        /// <summary>
        /// If the text does not parse, the object stays empty.
        /// </summary>
        public AdjustSessionSuccess(String jsonString)
        {
            JSONNode rootNode = JSON.Parse(jsonString);
            if (rootNode == null)
            {
                return;
            }
            this.Adid = AdjustUtils.GetJsonString(rootNode, AdjustUtils.KeyAdid);
            this.Message = AdjustUtils.GetJsonString(rootNode, AdjustUtils.KeyMessage);
            this.Timestamp = AdjustUtils.GetJsonString(rootNode, AdjustUtils.KeyTimestamp);

            // The response is read as a child node of the root, so no second string parse is
            // needed here.
            JSONNode jsonResponseNode = rootNode[AdjustUtils.KeyJsonResponse];
            if (jsonResponseNode == null)
            {
                return;
            }
            JSONClass objectNode = jsonResponseNode.AsObject;
            if (objectNode == null)
            {
                return;
            }
            this.JsonResponse = new Dictionary<String, object>();
            AdjustUtils.WriteJsonResponseDictionary(objectNode, JsonResponse);
        }

        /// <summary>
        /// Overwrites JsonResponse with a new dictionary whenever the text parses; a failed parse
        /// keeps the current value.
        /// </summary>
        public void BuildJsonResponseFromString(String jsonResponseString)
        {
            JSONNode jsonNode = JSON.Parse(jsonResponseString);
            if (jsonNode == null)
            {
                return;
            }

            this.JsonResponse = new Dictionary<String, object>();
            AdjustUtils.WriteJsonResponseDictionary(jsonNode.AsObject, this.JsonResponse);
        }

        /// <summary>
        /// Serializes the current dictionary through AdjustUtils.
        /// </summary>
        public String GetJsonResponse()
        {
            return AdjustUtils.GetJsonResponseCompact(this.JsonResponse);
        }
    }
}
