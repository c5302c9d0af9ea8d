/*
 * String keys for the currency shop's daily deal, coins and cash categories.
 */
namespace PearlsPeril.Shop
{
    public static class CurrencyShopCategory
    {
        public const string DAILY_DEAL = "dailydeal";
        public const string COINS = "coins";
        public const string CASH = "cash";
    }
}
