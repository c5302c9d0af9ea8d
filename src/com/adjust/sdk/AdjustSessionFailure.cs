/*
 * Holds the result of a failed session, built from either a string map or a JSON string, and also
 * records whether a retry is planned. Both constructors copy Adid, Message and Timestamp through
 * AdjustUtils helpers. The two constructors read WillRetry in different ways. JsonResponse is
 * filled only when the embedded response parses to a JSON object.
 */
using System;
using System.Collections.Generic;

namespace com.adjust.sdk
{
    public class AdjustSessionFailure
    {
        public string Adid { get; set; }
        public string Message { get; set; }
        public string Timestamp { get; set; }
        /// <summary>
        /// Defaults to false when the source gives no usable value.
        /// </summary>
        public Boolean WillRetry { get; set; }
        public Dictionary<string, object> JsonResponse { get; set; }

        public AdjustSessionFailure() { }
        /// <summary>
        /// A null map leaves strings null and WillRetry false.
        /// </summary>
        public AdjustSessionFailure(Dictionary<String, String> sessionFailureDataMap)
        {
            if (sessionFailureDataMap == null)
            {
                return;
            }
            this.Adid = AdjustUtils.TryGetValue(sessionFailureDataMap, AdjustUtils.KeyAdid);
            this.Message = AdjustUtils.TryGetValue(sessionFailureDataMap, AdjustUtils.KeyMessage);
            this.Timestamp = AdjustUtils.TryGetValue(sessionFailureDataMap, AdjustUtils.KeyTimestamp);
            bool willRetry;
            // TryParse accepts "true" or "false" in any letter case; a missing or other value
            // leaves WillRetry false without throwing.
            if (bool.TryParse(AdjustUtils.TryGetValue(sessionFailureDataMap, AdjustUtils.KeyWillRetry), out willRetry))
            {
                this.WillRetry = willRetry;
            }

            var jsonResponseString = AdjustUtils.TryGetValue(sessionFailureDataMap, AdjustUtils.KeyJsonResponse);
            JSONNode jsonNode = JSON.Parse(jsonResponseString);
            // A response that does not parse, or is not an object, leaves JsonResponse null.
            if (jsonNode != null && jsonNode.AsObject != null)
            {
                this.JsonResponse = new Dictionary<String, object>();
                AdjustUtils.WriteJsonResponseDictionary(jsonNode.AsObject, this.JsonResponse);
            }
        }

        public AdjustSessionFailure(String jsonString)
        {
            JSONNode rootNode = JSON.Parse(jsonString);
            if (rootNode == null)
            {
                return;
            }
            this.Adid = AdjustUtils.GetJsonString(rootNode, AdjustUtils.KeyAdid);
            this.Message = AdjustUtils.GetJsonString(rootNode, AdjustUtils.KeyMessage);
            this.Timestamp = AdjustUtils.GetJsonString(rootNode, AdjustUtils.KeyTimestamp);
            // Convert.ToBoolean returns false for a null string but throws FormatException for
            // text other than "true" or "false", unlike the TryParse used for maps.
            this.WillRetry = Convert.ToBoolean(AdjustUtils.GetJsonString(rootNode, AdjustUtils.KeyWillRetry));

            JSONNode jsonResponseNode = rootNode[AdjustUtils.KeyJsonResponse];
            if (jsonResponseNode == null)
            {
                return;
            }
            // Only an object can fill the dictionary; any other node ends construction with
            // JsonResponse null.
            JSONClass objectNode = jsonResponseNode.AsObject;
            if (objectNode == null)
            {
                return;
            }
            this.JsonResponse = new Dictionary<String, object>();
            AdjustUtils.WriteJsonResponseDictionary(objectNode, JsonResponse);
        }

        /// <summary>
        /// On a parse failure the method returns early and keeps any existing JsonResponse;
        /// otherwise it builds a new dictionary.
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
        /// The compact text comes from AdjustUtils from the current dictionary, which may be null.
        /// </summary>
        public String GetJsonResponse()
        {
            return AdjustUtils.GetJsonResponseCompact(this.JsonResponse);
        }
    }
}
