/*
 * Declares two energy purchase tracking calls. Every amount, price and discount is passed as a
 * string, so callers format numbers before calling.
 */
namespace PearlsPeril.Shared
{
    public interface IEnergyPurchaseTracking
    {
        void TrackPurchasePack(string currency, string currencyAmount, string costAmount, string discount);

        void TrackEnergyPurchase(string category, string currency, string rewardCurrency, string rewardAmount,
                                 string teoIdentifier, string price);
    }
}
