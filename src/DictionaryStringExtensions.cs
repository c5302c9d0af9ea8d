/*
 * Serializes any dictionary to JSON text with Newtonsoft.Json defaults.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

public static class DictionaryStringExtensions
{
	public static string DictToString<TKey, TValue>(this Dictionary<TKey, TValue> dict)
	{
		return JsonConvert.SerializeObject(dict);
	}
}
