/*
 * Null-or-empty checks; the enumerable version calls MoveNext once, so a lazy sequence runs up to
 * its first item.
 */
using System.Collections;

namespace Alsanor.Core.Utilities {
	public static class IEnumerableExtensions {
		public static bool IsNullOrEmptyCollection(this ICollection collection) {
			return collection == null || collection.Count == 0;
		}

		public static bool IsNullOrEmptyEnumerable(this IEnumerable enumerable) {
			return enumerable == null || !enumerable.GetEnumerator().MoveNext();
		}
	}
}
