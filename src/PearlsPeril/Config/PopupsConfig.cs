/*
 * Holds popup triggers and per-situation limits. OrderedTriggers sorts the triggers by priority,
 * and each trigger reports whether it applies at app start or on return to the island.
 */
using System.Collections.Generic;
using System.Linq;

namespace PearlsPeril.Config
{
	public class PopupsConfig
	{
		public enum Situation
		{
			APP_START,          //Mainapp startup
			RETURN_TO_ISLAND    //Ingameapp returned to MainApp
		}
		
		public Dictionary<string, PopupTriggerConfig> triggers;
		public int max_popups_start;
		public int max_popups_return;

		/// <summary>
		/// Returns a new list sorted by ascending priority, so lower values come first. OrderBy is
		/// stable, so ties keep dictionary enumeration order, and a null triggers dictionary
		/// throws.
		/// </summary>
		public List<PopupTriggerConfig> OrderedTriggers()
		{
			List<PopupTriggerConfig> triggerList = new List<PopupTriggerConfig>();
			foreach (KeyValuePair<string, PopupTriggerConfig> keyValuePair in triggers)
			{
				triggerList.Add(keyValuePair.Value);
			}
			return triggerList.OrderBy(t => t.priority).ToList();
		}

	}

	public class PopupTriggerConfig
	{
		public string id;
		public float priority;
		public bool at_app_start;
		public bool on_return_to_island;

		/// <summary>
		/// A trigger with both flags set matches both situations.
		/// </summary>
		public bool MatchesSituation(PopupsConfig.Situation situation)
		{
			return (situation == PopupsConfig.Situation.APP_START && at_app_start) ||
				   (situation == PopupsConfig.Situation.RETURN_TO_ISLAND && on_return_to_island);
		}
	}
}
