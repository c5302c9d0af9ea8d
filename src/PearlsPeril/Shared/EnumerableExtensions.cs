/*
 * Shuffles, picks random elements, adds, joins and splits sequences. Both Shuffle overloads go
 * through ShuffleInPlace; Shuffle without a random and RandomElement draw from PPAdapters.Random,
 * while the copying Shuffle uses the random it is given.
 */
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
			// Swaps from the last index down to 1, so an empty or single-item list is left
			// unchanged.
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

		public static T RandomElementAt<T>(this IEnumerable<T> source)
		{
			var list = source.ToList();
			// An empty source gives default(T), as RandomElement does for an empty list.
			return list.RandomElement(false);
		}

		public static List<T> AddElements<T>(this List<T> list, params T[] items)
		{
			list.AddRange(items);
			return list;
		}

		public static void AddRangeElementsIfNotAlreadyPresent<T>(this List<T> list, IEnumerable<T> items)
		{
			foreach (T item in items)
			{
				// Duplicates inside items are added only once, because the first copy is already
				// in the list when the next is checked.
				if (!list.Contains(item))
				{
					list.Add(item);
				}
			}
		}

		public static string ToCommaSeparateList<T>(this IEnumerable<T> source)
		{
			return string.Join(",", source);
		}

		public static IEnumerable<IEnumerable<T>> SplitInChunks<T>(this IEnumerable<T> source, int chunkSize)
		{
			// Integer division groups consecutive items: with chunkSize 2, indexes 0, 1 and 2 give
			// the chunks {0, 1} and {2}.
			return source.Select((item, index) => new { item, index })
				.GroupBy(entry => entry.index / chunkSize)
				.Select(group => group.Select(entry => entry.item));
		}

		public static T RemoveAndGetAt<T>(this IList<T> list, int index)
		{
			T item = list[index];
			list.RemoveAt(index);
			return item;
		}
	}
}
