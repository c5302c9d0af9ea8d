using Alsanor.MinMVC;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using PearlsPeril.VideoAds;
using UnityEngine;

namespace PearlsPeril.EnergyShop
{
    /// <summary>
    /// Fills the energy shop with the cards of one render strategy and buys the pressed card: a
    /// video card after its ad was watched, any other through the purchase executioner.
    /// </summary>
    public class EnergyShopContentView : ContextBehaviour
    {
        [Inject]
        public IVideoAdsService videoAdsService;

        private AEnergyShopContentRenderStrategy strategy;
        private EnergyPurchaseExecutioner executioner;

        public void Show(AEnergyShopContentRenderStrategy strategy, MonoBehaviour shopRoot)
        {
            Deactivate();
            Context.Inject(this);
            executioner = new EnergyPurchaseExecutioner(Context, shopRoot.gameObject);
            this.strategy = strategy;

            foreach (IEnergyCardModel model in strategy.GetCards())
            {
                AEnergyCardView card = strategy.GetShopCardForType(model.ProductCardType);
                if (card == null)
                {
                    continue;
                }
                card.Show(model);
                card.gameObject.SetActive(true);
                card.clickedSignal.AddListener(HandleCardClicked);
            }
        }

        /// <summary>
        /// Returns the shown cards to their pool, which also drops their click listeners.
        /// </summary>
        public void Deactivate()
        {
            if (strategy != null)
            {
                strategy.HideTargetViews();
                strategy = null;
            }
        }

        private void HandleCardClicked(IEnergyCardModel model)
        {
            if (model.ProductCardType == EnergyProductCardType.video)
            {
                videoAdsService.ShowVideoAd(TrackingSource.ADS_FROM_ENERGY_TEO, result =>
                {
                    if (result == VideoAdResult.Success)
                    {
                        Buy(model);
                    }
                });
            }
            else
            {
                Buy(model);
            }
        }

        private void Buy(IEnergyCardModel model)
        {
            if (executioner.CanPurchase(model))
            {
                executioner.Purchase(model);
                executioner.TrackPurchase(model);
            }
        }
    }
}
