/*
 * Looks up region entries by grid coordinates and turns the matching entry into an unlock price.
 */
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.GameState;

namespace PearlsPeril.Config
{
	public class RegionsConfig
	{
		public List<RegionsConfigEntry> regions;

		public RegionsConfigEntry GetEntry(IntVector2 region)
		{
			// The axes are crossed: entry.x is compared with region.y and entry.y with region.x,
			// so region (2,5) finds the entry with x 5 and y 2.
			return regions == null ? null : regions.FirstOrDefault(entry => entry.x == region.y && entry.y == region.x);
		}

		public Price GetPrice(IntVector2 region)
		{
			var config = GetEntry(region);
			// The price combines coins, badges taken from unlock and Resource.Material(1,
			// materials); a region with no entry gets a default Price.
			return config != null ? new Price(Resource.Coins(config.coins), Resource.Badges(config.unlock), Resource.Material(1, config.materials)) : new Price();
		}

		
		public const int REGION_SIZE = 5;
	}
}
