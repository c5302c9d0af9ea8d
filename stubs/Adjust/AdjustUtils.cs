// Stand-in for the Adjust SDK (com.adjust.sdk): the keys and helpers its callback results read with, over the
// small JSON reader the SDK carries (here backed by Newtonsoft.Json).
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.adjust.sdk
{
	public class JSONNode
	{
		internal readonly JToken token;

		internal JSONNode(JToken token) { this.token = token; }

		internal static JSONNode Wrap(JToken token)
		{
			if (token == null)
				return null;
			return token is JObject ? new JSONClass(token) : new JSONNode(token);
		}

		public JSONNode this[string key] { get { return Wrap((token as JObject)?[key]); } }

		public string Value { get { return token is JValue value ? System.Convert.ToString(value.Value, System.Globalization.CultureInfo.InvariantCulture) ?? "" : ""; } }

		public JSONClass AsObject { get { return this as JSONClass; } }

		public override string ToString() { return token.ToString(Formatting.None); }
	}

	public class JSONClass : JSONNode
	{
		internal JSONClass(JToken token) : base(token) { }
	}

	public static class JSON
	{
		public static JSONNode Parse(string aJSON)
		{
			if (string.IsNullOrEmpty(aJSON))
				return null;
			return JSONNode.Wrap(JToken.Parse(aJSON));
		}
	}

	public static class AdjustUtils
	{
		public const string KeyAdid = "adid";
		public const string KeyMessage = "message";
		public const string KeyTimestamp = "timestamp";
		public const string KeyEventToken = "eventToken";
		public const string KeyWillRetry = "willRetry";
		public const string KeyJsonResponse = "jsonResponse";

		public static string TryGetValue(Dictionary<string, string> dictionary, string key)
		{
			return dictionary.TryGetValue(key, out string value) ? value : null;
		}

		public static string GetJsonString(JSONNode node, string key)
		{
			return node[key]?.Value;
		}

		public static void WriteJsonResponseDictionary(JSONClass jsonObject, Dictionary<string, object> output)
		{
			foreach (JProperty property in ((JObject)jsonObject.token).Properties())
				output[property.Name] = Plain(property.Value);
		}

		public static string GetJsonResponseCompact(Dictionary<string, object> dictionary)
		{
			return dictionary == null ? "" : JsonConvert.SerializeObject(dictionary, Formatting.None);
		}

		static object Plain(JToken token)
		{
			switch (token)
			{
				case JObject o:
					return o.Properties().ToDictionary(p => p.Name, p => Plain(p.Value));
				case JArray a:
					return a.Select(Plain).ToList();
				default:
					return new JSONNode(token).Value;
			}
		}
	}
}
