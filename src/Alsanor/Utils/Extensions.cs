/*
 * Small helpers for strings, sequences and collections.
 */
using System;
using System.Collections.Generic;
using System.Linq;

public static class AlsanorExtensions
{
	public static IEnumerable<T> YieldOnItem<T>(this T item)
	{
		yield return item;
	}

	public static bool IsNullOrEmpty(this string value)
	{
		return string.IsNullOrEmpty(value);
	}

	public static bool IsNullOrEmpty<T>(this IEnumerable<T> values)
	{
		// Null counts as empty, and Any reads at most one element.
		return values == null || !values.Any();
	}

	public static bool EqualsIgnoreCase(this string value, string other)
	{
		return string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
	}

	public static bool ContainsIgnoreCase(this string value, string part)
	{
		// An empty part always matches; a null value throws.
		return value.IndexOf(part, StringComparison.OrdinalIgnoreCase) >= 0;
	}

	/// <summary>
	/// Contains is linear on lists, so each add costs O(n).
	/// </summary>
	public static void AddIfNotAlreadyPresent<T>(this ICollection<T> values, T item)
	{
		if (!values.Contains(item))
		{
			values.Add(item);
		}
	}
}
