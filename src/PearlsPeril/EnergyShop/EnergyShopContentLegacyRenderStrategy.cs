/*
 * Builds energy shop cards from a fixed built-in list rather than from shop configuration. The
 * instance serves as both sprite provider and card config provider for EnergyShopCardsBuilder. The
 * list holds a wait-for-recharge card, an unlimited card with id 1, three regular cards with ids 2
 * to 4, and an ellarix card when the custom banners feature is on.
 */
using PearlsPeril.Config;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using PearlsPeril.Shop.TargettedOffers;
using Alsanor.MinMVC;
using System.Collections.Generic;

namespace PearlsPeril.EnergyShop
{
    public class EnergyShopContentLegacyRenderStrategy : AEnergyShopContentRenderStrategy, IProductCardConfigProvider
    {
        // Services
        [Inject]
        public ILocalizationService localizationService;
        [Inject]
        public IConfigService configService;

        [Inject]
        public IFeaturesService featuresService;
        
    
        ProductCardConfig[] legacyShopCards;

        public override IEnergyCardModel[] GetCards ()
        {
            var energyAvailability = configService.Get<EnergyProductConfig>();
            var cardsBuilder = new EnergyShopCardsBuilder(energyAvailability, localizationService, this);
            // this is passed twice: once as the image provider to the constructor and once as the
            // card config source to BuildWith.
            return cardsBuilder.BuildWith(this);
        }

        public ProductCardConfig[] Cards()
        {
            // The list is built once per instance, so the feature flag is read only on the first
            // call, and a later change to it does not alter the cards.
            if (legacyShopCards != null)
            {
                return legacyShopCards;
            }

            string regularCardType = EnergyProductCardType.regular.ToString ();
            List<ProductCardConfig> cardConfigs = new List<ProductCardConfig> { 
                new ProductCardConfig { product = EnergyProductCardType.wait_for_recharge.ToString() },
                new ProductCardConfig { product = EnergyProductCardType.unlimited.ToString(), id = 1 },
                new ProductCardConfig { product = regularCardType, id = 2 },
                new ProductCardConfig { product = regularCardType, id = 3 },
                new ProductCardConfig { product = regularCardType, id = 4 }
            };
            if (ShouldAddEllaRixCard()) {
                cardConfigs.Add (new ProductCardConfig { product = EnergyProductCardType.ellarix.ToString () });
            }
            legacyShopCards = cardConfigs.ToArray ();

            return legacyShopCards;
        }

        private bool ShouldAddEllaRixCard() 
        {
            return featuresService.IsFeatureEnabled(FeatureType.CUSTOM_ELLARIX_BANNERS);
        }

    }
}
