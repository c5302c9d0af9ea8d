using PearlsPeril.GameState;
using PearlsPeril.Shared;
using PearlsPeril.Shop;
using Alsanor.UnityFramework;

namespace PearlsPeril.Island
{
    /// <summary>
    /// Handles the player's speed-up, sell and upgrade actions for an island item. Each action
    /// charges or credits resources through ResourceManager and then changes the item.
    /// </summary>
    public class IsoItemInventoryController
    {
        PaymentService PaymentService
        {
            get { return ServiceLocator.Get<PaymentService>(true); }
        }

        ResourceManager ResourceManager
        {
            get { return ServiceLocator.Get<ResourceManager>(true); }
        }

        TrackingService TrackingService
        {
            get { return ServiceLocator.Get<TrackingService>(true); }
        }

        public void HandleItemSpeedUp(IsoItem item, Price price, bool isDiscounted)
        {
            // If payment fails, nothing is changed and the out-of-currency flow opens for the
            // first resource in the price.
            if (ResourceManager.Pay(price))
            {
                // Only discounted speed-ups send a purchase tracking event. It records the amount
                // and name of the first resource in the price.
                if (isDiscounted)
                {
                    var item_price = (item.Config.complete_cost - PaymentService.GetIsoItemSpeedupDiscountFactor()).ToString();
                    var amount = price.Resources[0].Amount.ToString();
                    var currency = price.Resources[0].Name;
                    TrackingService.TrackPurchase("ppp", currency, null, null, null, null, amount, item_price);
                }

                item.DoUpgrade(true, isDiscounted);

                var game = SceneManager.Get<IslandIsoRoot>();
                // Finishing the timer after DoUpgrade ends the item's running countdown.
                game.services.timerService.FinishTimer(item);
            }
            else
            {
                OutOfCurrencyFlow.Trigger(price.Resources[0]);
            }
        }

        public void HandleItemSold(IsoItem item)
        {
			AlsanorDebug.Log("sell", item.GridPosition, item.Config.name, item.Config.sales_revenue);
            // The item is sold before the reward is added, and the reward comes from the config's
            // sell price.
            item.Sell();
            var reward = item.Config.GetSellPrice();
            ResourceManager.Add(reward);
        }

        public void HandleItemUpgradeStarted(IsoItem item)
        {
			// Prices the next level, Level + 1. If payment fails, the request is silently dropped.
			var price = item.Config.GetUpgradePrice(item.Level + 1);

            if (ResourceManager.Pay(price))
            {
                item.StartUpgrade();
                item.IsSelected = false;
            }
        }
    }
}
