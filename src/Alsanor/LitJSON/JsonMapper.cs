using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Alsanor.LitJSON
{
	/// <summary>
	/// Writes and reads the public fields and properties of objects as JSON, handing on to Newtonsoft.Json;
	/// members marked with JsonIgnore are left out.
	/// </summary>
	public static class JsonMapper
	{
		class Resolver : DefaultContractResolver
		{
			protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
			{
				var property = base.CreateProperty(member, memberSerialization);
				if (member.GetCustomAttribute<JsonIgnoreAttribute>() != null)
				{
					property.Ignored = true;
				}
				return property;
			}
		}

		static readonly JsonSerializerSettings settings = new JsonSerializerSettings { ContractResolver = new Resolver() };

		public static string ToJson(object obj)
		{
			return JsonConvert.SerializeObject(obj, settings);
		}

		public static T ToObject<T>(string json)
		{
			return JsonConvert.DeserializeObject<T>(json, settings);
		}
	}
}
