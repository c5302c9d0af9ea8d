using System.Collections;

namespace Alsanor.Core.Utilities
{
	public static class CollectionExtensions
	{
		public static bool IsNullOrEmptyCollection(this ICollection collection)
		{
			return Alsanor.Utils.IEnumerableExtensions.IsNullOrEmptyCollection(collection);
		}

		public static bool IsNullOrEmptyEnumerable(this IEnumerable enumerable)
		{
			return Alsanor.Utils.IEnumerableExtensions.IsNullOrEmptyEnumerable(enumerable);
		}
	}
}
