/*
 * Holds monument rewards, each with a type, an amount and an integer probability, and picks one of
 * them by a cumulative draw.
 */
using System.Collections.Generic;
using System.Linq;
using static PearlsPeril.Shared.PPAdapters;

namespace PearlsPeril.Config
{
	public class MonumentRewardConfig : List<MonumentRewardConfigEntry>
	{
		public MonumentRewardConfigEntry GetRandomItem()
		{
			// Entries are sorted by prob ascending, and each draw is compared against running
			// sums. With probs 10, 30 and 60, draws below 10 give the first entry, below 40 the
			// second and below 100 the third.
			List<MonumentRewardConfigEntry> orderedList = this.OrderBy(entry => entry.prob).ToList();

			int rand = Random.Next(0, 100);
			int limit = 0;

			for (int i = 0; i < orderedList.Count; i++)
			{
				limit += orderedList[i].prob;
				if (rand < limit)
				{
					return orderedList[i];
				}
			}
			// Reached when the draw is at or above the sum of all prob values, for example when
			// the probs add up to less than 100.
			return null;

		}
	}

	public class MonumentRewardConfigEntry
	{
		public string type;
		public int amount;
		public int prob;
	}
}
