using System;
using System.Collections.Generic;

namespace Alsanor.Core.Utilities
{
	public static class DictionaryExtensions
	{
		/// <summary>
		/// The stored value, or a new one from create, which is stored for the next call.
		/// </summary>
		public static TValue GetValueOrAddAndReturnDefault<TKey, TValue>(this Dictionary<TKey, TValue> dictionary, TKey key, Func<TValue> create)
		{
			TValue value;
			if (!dictionary.TryGetValue(key, out value))
			{
				value = create();
				dictionary.Add(key, value);
			}
			return value;
		}
	}
}
