/*
 * Extension helpers for IDictionary: bulk removal, add only when absent, and get or create.
 */
using System.Collections.Generic;

public static class DictionaryExtensions
{
	public static void RemoveAll<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, IEnumerable<TKey> keys)
	{
		foreach (TKey key in keys)
		{
			// Keys that are not present are skipped, since Remove returns false instead of
			// throwing.
			dictionary.Remove(key);
		}
	}

	public static void AddIfKeyNotPresent<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key, TValue value)
	{
		// An existing entry stays unchanged rather than being overwritten or making Add throw on
		// the duplicate.
		if (!dictionary.ContainsKey(key))
		{
			dictionary.Add(key, value);
		}
	}

	public static TValue GetValueOrCreateAndAdd<TKey, TValue>(this IDictionary<TKey, TValue> dictionary, TKey key) where TValue : new()
	{
		TValue value;
		// A missing key gets a new TValue stored under it, so later calls find it instead of
		// creating another.
		if (!dictionary.TryGetValue(key, out value))
		{
			value = new TValue();
			dictionary.Add(key, value);
		}
		return value;
	}
}
