/*
 * Declares the daily deal controller, which also serves as an IPredictionStorage. It updates the
 * deal or rebuilds it from a configured product and bonus, runs a purchase as an IEnumerator
 * coroutine, records the purchase time, and exposes update and tick signals.
 */
namespace PearlsPeril.DailyDeals {

    using System.Collections;
    using Config;
    using Tracking;
    using Magic8Ball;
    using Alsanor.Signals;

    public interface IDailyDealController : IPredictionStorage {
        void UpdateDailyDeal();

        DailyDealData RecreateDailyDeal( ConfiguredProduct product, string bonusType,
            string bonusSubtype, int bonusAmount );

        IEnumerator StartPurchase( TrackingSource purchaseHandler );
        void SetTimeOfPurchase();

        PPSignal OnUpdate { get; }
        PPSignal OnTick { get; }
    }
}
