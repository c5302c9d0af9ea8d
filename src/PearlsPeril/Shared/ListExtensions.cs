/*
 * Removes the last item by passing index Count - 1 to RemoveAndGetAt.
 */
using System.Collections.Generic;

namespace PearlsPeril.Shared
{
	public static class ListExtensions
	{
		public static T RemoveAndGetLast<T>(this IList<T> list)
		{
			return list.RemoveAndGetAt(list.Count - 1);
		}
	}
}
