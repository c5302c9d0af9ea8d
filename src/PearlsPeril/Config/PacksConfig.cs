/*
 * Describes ticket packs, unlimited-energy packs and how many days to wait between purpose packs.
 * The wait depends on how many times the player cancelled.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PearlsPeril.Config
{
	public class PacksConfig
	{
		public PacksConfigEntryContainer packs;
		public PurposePacksFrequency packs_frequency;
		public PurposePacksFrequency building_timer_packs_frequency;
	}

	public class PacksConfigEntryContainer 
	{
		public List<PackConfigEntry> ticket;
		public List<UnlimitedEnergyPackConfigEntry> unlimited_energy;
	}

	public class PackConfigEntry 
	{
		public string id;
		public int amount;
		public int costs;
		public int discount;
		
		/// <summary>
		/// JsonIgnore fields are not read from the data and keep false and 0 until runtime code
		/// sets them.
		/// </summary>
		[JsonIgnore]
		public bool isPurposePack;
		[JsonIgnore]
		public int iconIndex;
	}

	public class UnlimitedEnergyPackConfigEntry 
	{
		public string id; 
		public int duration;
		public int costs;
		public int wday;
	}

	public class PurposePacksFrequency
	{
		public int purchased;
		public int non_purchased;
		public int cancel_three;
		public int cancel_four;

		/// <summary>
		/// Zero cancellations returns purchased, 1–2 returns non_purchased, 3 returns cancel_three
		/// and 4 or more returns cancel_four. Negative counts also fall into the non_purchased
		/// branch.
		/// </summary>
		public int GetDaysTillNextPurposePack(int timesCanceled)
		{
			if (timesCanceled == 0)
			{
				return purchased;
			}
			else if (timesCanceled < 3)
			{
				return non_purchased;
			}
			else if (timesCanceled < 4)
			{
				return cancel_three;
			}
			else 
			{
				return cancel_four;
			}
		}
	}
}
