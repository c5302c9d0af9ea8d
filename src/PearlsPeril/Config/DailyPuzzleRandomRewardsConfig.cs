/*
 * Holds small and big pools of weighted daily-puzzle rewards and can look up the key under which a
 * given entry is stored.
 */
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Shared;

namespace PearlsPeril.Config
{

	public class DailyPuzzleRandomRewardsConfig
	{
		public Dictionary<string, DailyPuzzleRandomRewardEntry> small_random;
		public Dictionary<string, DailyPuzzleRandomRewardEntry> big_random;

		
		public string GetRandomRewardId(string type, DailyPuzzleRandomRewardEntry entry)
		{
			Dictionary<string, DailyPuzzleRandomRewardEntry> dict;
			// Only the exact string "small_random" selects the small pool; any other type,
			// including null-free unknown values, reads the big pool.
			if (type.Equals("small_random"))
			{
				dict = small_random;
			}
			else
			{
				dict = big_random;
			}
			
			// Matches by reference, so only the stored instance is found; with no match the
			// default pair's Key, null, is returned.
			return dict.FirstOrDefault(kv => kv.Value == entry).Key;
		}
	}
}
