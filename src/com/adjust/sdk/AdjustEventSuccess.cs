/*
 * Holds the result of a successful tracked event, built from either a string map or a JSON string.
 * Both constructors copy Adid, Message, Timestamp and EventToken through AdjustUtils helpers.
 * JsonResponse is built only when the embedded response parses to a JSON object; otherwise it
 * stays null. GetJsonResponse turns the dictionary back into compact text.
 */
using System;
using System.Collections.Generic;

namespace com.adjust.sdk
{
    public class AdjustEventSuccess
    {
        public string Adid { get; set; }
        public string Message { get; set; }
        public string Timestamp { get; set; }
        public string EventToken { get; set; }
        /// <summary>
        /// Null unless a response object was parsed, so readers must check for null.
        /// </summary>
        public Dictionary<string, object> JsonResponse { get; set; }

        public AdjustEventSuccess() { }

        /// <summary>
        /// A null map leaves every property null.
        /// </summary>
        public AdjustEventSuccess(Dictionary<String, String> eventSuccessDataMap)
        {
            if (eventSuccessDataMap == null)
            {
                return;
            }
            this.Adid = AdjustUtils.TryGetValue(eventSuccessDataMap, AdjustUtils.KeyAdid);
            this.Message = AdjustUtils.TryGetValue(eventSuccessDataMap, AdjustUtils.KeyMessage);
            this.Timestamp = AdjustUtils.TryGetValue(eventSuccessDataMap, AdjustUtils.KeyTimestamp);
            this.EventToken = AdjustUtils.TryGetValue(eventSuccessDataMap, AdjustUtils.KeyEventToken);
            // The response arrives as one nested JSON string inside the map and is parsed
            // separately from the plain fields.
            var jsonResponseString = AdjustUtils.TryGetValue(eventSuccessDataMap, AdjustUtils.KeyJsonResponse);
            JSONNode jsonNode = JSON.Parse(jsonResponseString);
            // Both checks are needed: the text may not parse, or it may parse to something other
            // than an object, such as an array.
            if (jsonNode != null && jsonNode.AsObject != null)
            {
                this.JsonResponse = new Dictionary<String, object>();
                AdjustUtils.WriteJsonResponseDictionary(jsonNode.AsObject, this.JsonResponse);
            }
        }

        public AdjustEventSuccess(String jsonString)
        {
            // If the text does not parse, every property stays null.
            JSONNode rootNode = JSON.Parse(jsonString);
            if (rootNode == null)
            {
                return;
            }
            this.Adid = AdjustUtils.GetJsonString(rootNode, AdjustUtils.KeyAdid);
            this.Message = AdjustUtils.GetJsonString(rootNode, AdjustUtils.KeyMessage);
            this.Timestamp = AdjustUtils.GetJsonString(rootNode, AdjustUtils.KeyTimestamp);
            this.EventToken = AdjustUtils.GetJsonString(rootNode, AdjustUtils.KeyEventToken);

            // A missing or non-object response ends construction here with JsonResponse null; the
            // four plain fields are already set.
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
        /// Replaces any existing JsonResponse with a new dictionary; if the text does not parse,
        /// the old one is kept.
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

        public String GetJsonResponse()
        {
            return AdjustUtils.GetJsonResponseCompact(this.JsonResponse);
        }
    }
}
