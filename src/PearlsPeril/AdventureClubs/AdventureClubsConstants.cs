/*
 * Holds the live-ops theme names as string constants, so each theme value has one fixed spelling
 * that other code can refer to.
 */
namespace PearlsPeril.AdventureClubs
{
	public static class AdventureClubsConstants
	{
		public const string LIVE_OPS_THEME_DEFAULT = "default";

		public const string LIVE_OPS_THEME_COINS = "coins";

		public const string LIVE_OPS_THEME_CASH = "cash";

		public const string LIVE_OPS_THEME_DOUBLE_MYSTERY_GIFTS = "double";

		public const string LIVE_OPS_THEME_ENERGY = "energy";
	}
}
