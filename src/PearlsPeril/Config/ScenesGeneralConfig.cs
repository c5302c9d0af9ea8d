/*
 * Holds general scene settings as plain fields, and looks up how many items of each difficulty a
 * scene uses for a mastery level by comparing that level as a string.
 */
using System.Collections.Generic;
using System.Linq;

namespace PearlsPeril.Config
{
	public class ScenesGeneralConfig
	{
		public SceneRewardConfigEntry scene_reward;
		public Dictionary<string, int> scenarios_odds;
		public List<MasteryConfigEntry> objects_list;

		/// <summary>
		/// When no entry matches, for example mastery 7 against entries "0" to "4", the first
		/// entry's counts are used.
		/// </summary>
		public int[] GetItemsOfDifficultyForMastery(int mastery)
		{
			var masteryString = mastery.ToString();
			var configEntry = objects_list.FirstOrDefault(e => e.mastery == masteryString);

			return (configEntry ?? objects_list[0]).items_for_difficulty; 
		}
	}

	public class SceneRewardCompareConfigEntry
	{
		public int coins;
		public int perfect_value;
	}

	public class SceneRewardConfigEntry
	{
		public int coins;

		public SceneRewardCompareConfigEntry compare;
	}

	public class MasteryConfigEntry
	{
		public int[] items_for_difficulty;
		public string mastery;
	}
}
