/*
 * Category tests compare the config's category string exactly, so any difference in case or
 * spelling is no match; CategoryInt delegates the name lookup to IsoCategory.
 */
namespace PearlsPeril.Island
{
    public static class IsoItemCategoryExtensions
    {
        public static bool IsBuilding(this IsoItem item)
        {
            return item.Config.category == "buildings";
        }
        public static bool IsMonument(this IsoItem item)
        {
            return item.Config.category == "monuments";
        }

        public static int CategoryInt(this IsoItemConfig config)
        {
            return IsoCategory.CategoryNameToInt(config.category);
        }
    }
}
