/*
 * Keeps a count per rewarded item id in a dictionary that is only created on the first Add. A
 * count that falls to zero removes its entry. HasItem, AvailableItems, ContainingAmountOf and
 * IsEmpty all treat a null map, a missing key and a count of zero or less as "none".
 */
using System.Collections.Generic;

namespace PearlsPeril.GameState
{
	public class RewardedIsoItemsState
	{
		/// <summary>
		/// Public and null until the first Add, so every reader checks it for null first.
		/// </summary>
		public Dictionary<string, int> items;

		public RewardedIsoItemsState() { }

		public void Add(string itemId)
		{
			if (items == null) items = new Dictionary<string, int>();

			if (!items.ContainsKey(itemId))
			{
				items[itemId] = 0;
			}

			items[itemId] += 1;
		}

		public void Remove(string itemId)
		{
			if (items != null && items.ContainsKey(itemId))
			{
				// Decrements in place and drops the key once the count is zero or less: a count of
				// 1 becomes 0 and the entry is removed, while a count of 3 just becomes 2.
				if ((items[itemId] -= 1) <= 0)
				{
					items.Remove(itemId);
				}
			}
		}

		public bool HasItem(string itemId)
		{
			return items != null && items.ContainsKey(itemId) && items[itemId] > 0;
		}

		public List<string> AvailableItems()
		{
			var availableItems = new List<string>();

			if (items != null)
			{
				foreach (var pair in items)
				{
					if (pair.Value > 0)
					{
						availableItems.Add(pair.Key);
					}
				}
			}
			
			return availableItems; 
		}

		public int ContainingAmountOf(string itemId)
		{
			// HasItem covers a null map and a missing key, so an unknown id gives 0 instead of
			// throwing on the indexer.
			return HasItem(itemId) ? items[itemId] : 0;
		}

		public bool IsEmpty()
		{
			if (items != null)
			{
				foreach (var pair in items)
				{
					if (pair.Value > 0) return false;
				}
			}

			return true;
		}
	}
}
