/*
 * Item configuration read from JSON via Newtonsoft, with [JsonIgnore] on the computed members. It
 * derives purchase, upgrade, speed-up and completion prices as well as prestige per level from the
 * raw fields and the per-level list.
 */
using System.Collections.Generic;
using PearlsPeril.GameState;
using UnityEngine;
using Newtonsoft.Json;

namespace PearlsPeril.Island
{
	public class IsoItemConfig
	{
		public string id;
		public string name;
		public string category;
		public string seasonal;
		public string shop_category;
		public int width;
		public int height;
		public int iso_height;
		
		public int coins;
		public int cash;
		public int sales_revenue;
		public int prestige;
		public int badge_lock;
		
		public int sellable;
		public int complete_timer;
		public int complete_cost;
		public int discount;

		public List<BuildingLevel> level;
		public BuildingContract contract;
	
		/// <summary>
		/// -1 marks the parsed id as not yet cached; int.Parse throws for a non-numeric id.
		/// </summary>
		private int idAsInt = -1;
		[JsonIgnore]
		public int IdAsInt
		{
			get
			{
				if (idAsInt == -1)
				{
					idAsInt = int.Parse(id);
				}
				return idAsInt;
			}
		}

		[JsonIgnore] public bool IsSellable => sellable == 1;

		[JsonIgnore] public int CategoryAsInt => IsoCategory.CategoryNameToInt(category);

		[JsonIgnore] public bool IsPlant => category == IsoCategory.PLANTS;

		[JsonIgnore] public bool IsDecoration => category == IsoCategory.DECORATIONS;

		[JsonIgnore] public bool IsBuilding => category == IsoCategory.BUILDINGS;

		[JsonIgnore] public bool IsCloud => category == IsoCategory.CLOUDS;

		[JsonIgnore] public bool IsMonument => category == IsoCategory.MONUMENTS;

		[JsonIgnore] public bool IsBlocker => category == IsoCategory.BLOCKER;

		public Price GetPrice()
		{
			// Cash is charged when cash is above zero, otherwise coins; the badge requirement is
			// always added as a second resource.
			var currency = cash <= 0 ? Resource.Coins(coins) : Resource.Cash(cash);
			return new Price(currency, Resource.Badges(badge_lock));
		}

		public Price GetUpgradePrice(int nextLevel)
		{
			// Levels past the end of the list cost nothing.
			if (nextLevel >= level.Count)
			{
				return new Price();
			}
			// Negative levels map to 0, e.g. -1 fails the minimum check of the clamp and becomes
			// 0.
			var clippedLevel = Mathf.Clamp(nextLevel, 0, nextLevel);
			var buildingLevel = level[clippedLevel];
			var resources = new List<Resource>();
			// Each level holds an array of maps from material id strings to amounts; every entry
			// becomes one material resource.
			foreach (var resourceTypeAndPrice in buildingLevel.costs)
			{
				foreach (var material in resourceTypeAndPrice)
				{
					resources.Add(Resource.Material(int.Parse(material.Key), material.Value));
				}
			}

			return new Price(resources.ToArray());
		}

		public int GetSpeedupPriceWithDiscount(float discountInPercentage)
		{
			if (discountInPercentage < 0)
			{
				return complete_cost;
			}

			// The discount is capped at 100 percent; a complete_cost of 50 with 30 percent gives
			// 50 - 15 = 35, and 150 percent gives 0.
			return Mathf.FloorToInt(complete_cost - complete_cost * Mathf.Clamp(discountInPercentage, 0, 100) / 100);
		}

		public Price GetCompletionPrice(float progress)
		{
			var savedAmount = 0f;
			//just to be sure in the case of floating point errors.
			progress = (float) System.Math.Round(1 - progress, 2);
			if (progress <= 0.1f)
			{
				savedAmount = complete_cost * 0.75f;
			}
			else if (progress <= 0.25f)
			{
				savedAmount = complete_cost * 0.4f;
			}
			else if (progress <= 0.5f)
			{
				savedAmount = complete_cost * 0.3f;
			}
			else if (progress <= 0.75f)
			{
				savedAmount = complete_cost * 0.1f;
			}
			else if (progress <= 1)
			{
				//don't change the default.
			}

			// Rounded up, so any fraction of cash left is charged in full.
			var fullPriceMinusSaved = Mathf.CeilToInt(complete_cost - savedAmount);

			return new Price(Resource.Cash(fullPriceMinusSaved));
		}
		
		public int GetPrestigeDeltaToNextLevel(int nextLevel)
		{
			var prestigeOnLevel = GetPrestigeForLevel(nextLevel);
			// For nextLevel 0 the lower level is -1, whose prestige is 0, so the delta is the full
			// level-0 prestige.
			var prestigeDownLevel = GetPrestigeForLevel(nextLevel - 1);
			return prestigeOnLevel - prestigeDownLevel;
		}

		public int GetPrestigeForLevel(int level)
		{
		    // if negative then its locked or under construction
		    if (level < 0)
		    {
		        return 0;
		    }

		    // Levels past the list, or configs with no level list, fall back to the flat prestige
		    // value.
		    if (this.level != null && level < this.level.Count)
		    {
		        return this.level[level].prestige;
		    }
		    
            // otherwise return default prestige
		    return prestige;
		}
	}

	public class BuildingLevel
	{
		public int prestige;
		public Dictionary<string, int>[] costs;
	}

	public class BuildingContract
	{
		public int coins;
		public int time;
	}
}
