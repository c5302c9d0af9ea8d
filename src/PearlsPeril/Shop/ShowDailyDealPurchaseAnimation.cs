/*
 * Runs after a daily deal purchase: it waits for that deal's success dialogue, then, when the
 * bonus is an island item, records its subtype as recently added and refreshes the island UI's
 * inventory notification.
 */
using System.Collections;
using PearlsPeril.Island;
using PearlsPeril.Island.Inventory;
using PearlsPeril.Shared;
using Alsanor.MinMVC;

namespace PearlsPeril.Shop
{
    public class ShowDailyDealPurchaseAnimation
    {
        [Inject]
        public IPurchaseDialogues purchaseDialogues;

        [Inject]
        public IRecentlyAddedRewardables recentlyAddedRewardables;

        [Inject]
        public Alsanor.UnityFramework.ISceneManager sceneManager;

        public IEnumerator Execute(DailyDeals.DailyDealData dailyDeal)
        {
            yield return purchaseDialogues.ShowDailyDealPurchaseSuccessDialogue(dailyDeal);

            var DealBonus = dailyDeal.Bonus;
            // This is the same "iso_item" check that the shop's PurchaseSuccess uses after this
            // animation to open the inventory.
            if (DealBonus != null && DealBonus.ItemType == "iso_item")
            {
                recentlyAddedRewardables.AddRewardableId(DealBonus.ItemSubtype);
                sceneManager.Get<IslandUIRoot>().islandUIView.SetupInventoryNotification();
            }
        }
    }
}
