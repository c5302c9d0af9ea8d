/*
 * Lists the per-day daily puzzle rewards, each giving a day, a reward type, an amount and an
 * optional special random reward.
 */
using System.Collections.Generic;

namespace PearlsPeril.Config
{
	public class DailyPuzzleRewardsConfig : List<DailyPuzzleRewardEntry>
	{
	}


	public class DailyPuzzleRewardEntry
	{
		/// <summary>
		/// These values equal the pool names that GetRandomRewardId compares its type argument
		/// against.
		/// </summary>
		public const string TYPE_SMALL_RANDOM = "small_random";
		public const string TYPE_BIG_RANDOM = "big_random";


		public int day;
		public string type;
		public int amount;
		public DailyPuzzleRandomRewardEntry specialReward;
	}
}
