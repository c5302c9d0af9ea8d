using System.Collections.Generic;
using System.Linq;

namespace PearlsPeril.Shared
{
	public static class EnumerableExtensions
	{
		/// <summary>
		/// Shuffles the list in place.
		/// </summary>
		public static void Shuffle<T>(this IList<T> list)
		{
			ShuffleInPlace(list, PPAdapters.Random);
		}

		/// <summary>
		/// Returns a shuffled copy; the same seeded random gives the same order.
		/// </summary>
		public static IList<T> Shuffle<T>(this IEnumerable<T> source, IRandom random)
		{
			var list = source.ToList();
			ShuffleInPlace(list, random);
			return list;
		}

		private static void ShuffleInPlace<T>(IList<T> list, IRandom random)
		{
			for (int i = list.Count - 1; i > 0; i--)
			{
				int j = random.Next(i + 1);
				T item = list[i];
				list[i] = list[j];
				list[j] = item;
			}
		}

		/// <summary>
		/// Default for an empty list; with remove, the picked element is taken out of the list.
		/// </summary>
		public static T RandomElement<T>(this IList<T> list, bool remove)
		{
			if (list.Count == 0)
			{
				return default(T);
			}
			int index = PPAdapters.Random.Next(list.Count);
			return remove ? list.RemoveAndGetAt(index) : list[index];
		}

		public static T RemoveAndGetAt<T>(this IList<T> list, int index)
		{
			T item = list[index];
			list.RemoveAt(index);
			return item;
		}
	}
}
