/*
 * Holds extra-reward slot combinations and named probability tables. One method can strip
 * booster-token rewards out of every table.
 */
using System.Collections.Generic;

namespace PearlsPeril.Config
{
	public class ExtraRewardsConfig
	{
		private const string BOOSTER_TOKEN_TYPE_PREFIX = "token";
		
	    //Note: A list of Dictionaries containing all possible slot combinations
		public List<Dictionary<string, int>> slots;

		public Dictionary<string, Dictionary<string, int>> probabilities;

		/// <summary>
		/// Builds new tables instead of deleting keys, because removing from a dictionary while
		/// enumerating it throws. For example, {"a":{"coins":50,"token_x":10}} becomes
		/// {"a":{"coins":50}}. The slots list is left untouched, and a null probabilities field
		/// throws.
		/// </summary>
		public void PatchExtraRewardsConfigToExcludeBoosters()
		{
			Dictionary<string, Dictionary<string, int>> newProbabilitiesConfig = new Dictionary<string, Dictionary<string, int>>();
			
			foreach (var item in probabilities)
			{
				Dictionary<string, int> newItemProbabilities = new Dictionary<string, int>();
				
				foreach (var entry in probabilities[item.Key])
				{
					if(!entry.Key.StartsWith(BOOSTER_TOKEN_TYPE_PREFIX))
					{
						newItemProbabilities.Add(entry.Key, entry.Value);
					}
				}
				newProbabilitiesConfig.Add(item.Key, newItemProbabilities);
			}

			probabilities = newProbabilitiesConfig;
		}
	}
}
