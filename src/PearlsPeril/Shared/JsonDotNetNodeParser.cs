/*
 * Adapts the Alsanor JSON helper to IJsonParser; serialized output indents with a single space
 * instead of tabs.
 */
namespace PearlsPeril.Shared
{
    using global::UnityEngine;
    using Alsanor.Foundation.Json;

    public class JsonDotNetNodeParser : IJsonParser
    {
        public T ToObject<T>(string json)
        {
            return JSON.Deserialize<T>(json);
        }

        public string ToJson(object obj)
        {
            return JSON.Serialize(obj, useTabs:false, tabSize:1, tabChar:' ');
        }
    }
}
