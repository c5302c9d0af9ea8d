/*
 * Currency shop item model tied to a configured store product; its Id is the config's id, which is
 * the value clicks pass on as the product to buy.
 */
using PearlsPeril.Config;

namespace PearlsPeril.Shop
{
    public class CurrencyShopItemViewModel : AShopItemViewModel
    {
        public ConfiguredProduct config;
        public string productTitle;
        public string freeText;
        public bool isBestValue;
        public bool isMinimumRequired;

        public override string Id { get { return config.id;} }
    }
}
