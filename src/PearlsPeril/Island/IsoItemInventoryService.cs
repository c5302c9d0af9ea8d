/*
 * Spends resources on speeding up or starting item upgrades and reports speed-ups to tracking.
 * Each action runs only if ResourceManager.Pay returns true, so a failed payment leaves the item
 * unchanged.
 */
using MinMVC;
using PearlsPeril.GameState;
using PearlsPeril.Tracking;
using PearlsPeril.Backend;
using PearlsPeril.Shared;
using System;
namespace PearlsPeril.Island
{
    public class IsoItemInventoryService
    {
        [Inject]
        public ResourceManager resourceManager;

        [Inject]
        public TrackingService trackingService;

        [Inject]
        public TimerService timerService;

        public void HandleItemSpeedUp(IsoItem item, Price price, bool isDiscounted)
        {
            if (resourceManager.Pay(price, source: TrackingSource.FROM_SPEEDUP))
            {
                // Tracking runs before DoUpgrade and FinishTimer, so the time still remaining is
                // measured before the timer is finished.
                SendSpeedupTrackingCall(item, price, isDiscounted);
                item.DoUpgrade(true, isDiscounted);
                timerService.FinishTimer(item);
            }
        }

        public void HandleItemUpgradeStarted(IsoItem item)
        {
            // The price is the upgrade price for the next level. Example: a level 2 item pays the
            // level 3 price.
            if (resourceManager.Pay(item.Config.GetUpgradePrice(item.Level + 1), source: TrackingSource.FROM_UPGRADE))
            {
                item.StartUpgrade();
                item.IsSelected = false;
            }
        }

        public void SendSpeedupTrackingCall(IsoItem item, Price price, bool isDiscounted)
        {
            string trackingCategory = GetTrackingCategoryForItem(item);
            // Only the first resource of the price is reported.
            string trackingCurrency = price.Resources[0].Name;
            int trackingPrice = price.Resources[0].Amount;
            string trackingTimeRemaining;
            TimeSpan remainingTime = timerService.GetTimeToFinishTimer(item);
            trackingTimeRemaining = remainingTime.TotalSeconds.ToString();
            string discountAmount = null;
            if (isDiscounted == true)
            {
                int completeCost = item.Config.complete_cost;
                // Example: complete_cost 50 with 30 paid reports a discount of "20". The discount
                // is null when the price wasn't discounted.
                discountAmount = (completeCost - trackingPrice).ToString();
            }

            trackingService.TrackPurchaseSpeedup(trackingCategory, trackingCurrency, item.Config.id, item.Config.category, trackingPrice.ToString(), discountAmount, trackingTimeRemaining);
        }

        private string GetTrackingCategoryForItem(IsoItem item)
        {
            string category = string.Empty;
            switch (item.State)
            {
                case IsoItemState.UnderConstruction:
                    category = "construction";
                    break;

                case IsoItemState.Upgrading:
                    // Levels -1 and below still count as construction. Example: an upgrading item
                    // at level 2 reports "upgrade2". Any other state yields an empty string.
                    category = (item.Level <= -1) ? "construction" : "upgrade" + item.Level;
                    break;
            }
            return category;
        }
    }
}
