/*
 * Grants what a purchase paid for and reports its price. Execute books items only on Success, but
 * reports the price on both Success and OldReceipt, so a receipt seen before is tracked again but
 * grants nothing. Booking turns each bundle entry of the configured product into a Currency
 * resource and adds them all in one AddResources call. It then gives every server-sent reservation
 * through the reward service locally.
 */
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Backend;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.Shop;
using Alsanor.MinMVC;
using Alsanor.Services.ErrorAnalytics;

namespace PearlsPeril.Shared
{
    public class HandlePurchase
    {
        [Inject]
        public IIAPModel iapModel;

        [Inject]
        public IResourceManager resourceManager;

        [Inject]
        public RewardService rewardService;

        [Inject]
        public IAdjustService adjustService;

        /// <summary>
        /// Other states, such as Failed or FailedVerification, do nothing here.
        /// </summary>
        public virtual void Execute(TransactionResult.State state, string productId, IList<ResourceEntry> reservations)
        {
            if (state == TransactionResult.State.Success)
            {
                BookPurchase(productId, reservations);
            }

            if (state == TransactionResult.State.Success || state == TransactionResult.State.OldReceipt)
            {
                TrackAdjust(productId);
            }
        }

        private void TrackAdjust(string productId)
        {
            // Uses the configured product's storeProduct, so this needs the model to have linked
            // store data in OnInit or InitWebGlProducts.
            Product unityProduct = this.iapModel.GetConfiguredProduct(productId).storeProduct;
            adjustService.TrackPurchase(unityProduct.priceAmount, unityProduct.currencyCode);
        }

        private void BookPurchase(string productId, IList<ResourceEntry> reservations)
        {
            ConfiguredProduct product = this.iapModel.GetConfiguredProduct(productId);
            Resource[] resources = product.bundle.Select(CreateResource).ToArray();

            resourceManager.AddResources(resources);

            // Reservations are optional. IAPController passes null for store failures and the
            // verification response's list otherwise.
            if (reservations != null)
            {
                foreach (ResourceEntry entry in reservations)
                {
                    Reward<Resource> reward = rewardService.GetReservationReward(entry.type, entry.subtype, entry.amount);
                    if (reward != null)
                    {
                        rewardService.GiveRewardLocally(reward);
                    }
                    else
                    {
                        var context = $"Type: {entry.type} Subtype: {entry.subtype} Amount: {entry.amount}";
                        Log.Error("Reservation reward not found", context);
                    }
                }
            }
        }

        /// <summary>
        /// Maps a bundle entry's currency name to its id through CurrencyId.NameToId and keeps the
        /// amount unchanged.
        /// </summary>
        Resource CreateResource(ConfiguredProduct.BundleEntry entry)
        {
            return new Resource(ResourceType.Currency, CurrencyId.NameToId(entry.type), entry.amount);
        }
    }

}
