/*
 * Builds an item's sell price as a single coin resource worth its sales_revenue.
 */
using PearlsPeril.GameState;

namespace PearlsPeril.Island
{
    public static class IsoItemConfigExtensions
    {
        public static Price GetSellPrice(this IsoItemConfig config)
        {
            return new Price(new[] { Resource.Coins(config.sales_revenue) });
        }
    }
}
