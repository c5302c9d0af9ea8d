/*
 * Decides which product card configs the energy shop shows. The constructor picks one list from
 * the shop config, once. After the session has bought a targeted offer it picks the standard
 * offer. Otherwise it picks the targeted list whose key matches the service's current offer id, or
 * the standard offer if no key matches. Cards then filters that list on every call against the
 * current session, game data and energy manager state. Availability changes therefore show without
 * a rebuild, but the choice of list does not.
 */
using System.Linq;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Magic8Ball;
using PearlsPeril.Shared;
using PearlsPeril.Shop.TargettedOffers;
using Alsanor.Services.ErrorAnalytics;

namespace PearlsPeril.EnergyShop
{
    public class EnergyShopProductCardProvider : IProductCardConfigProvider
    {
        private readonly ISessionService sessionService;
        private readonly EnergyManager energyManager;

        /// <summary>
        /// Stays null when the shop config or its energy entry is missing, and Cards then returns
        /// an empty array.
        /// </summary>
        private readonly ProductCardConfig[] productCardConfigs;
        private readonly IGameStateService gameStateService;


        public EnergyShopProductCardProvider(ShopsConfig shopsConfig, ITargetedOffersService targetedOffersService, ISessionService sessionService, EnergyManager energyManager, IGameStateService gameStateService)
        {
            this.sessionService = sessionService;
            this.energyManager = energyManager;
            this.gameStateService = gameStateService;

            if (ConfigHasEnergyShopEntry(shopsConfig))
            {
                ShopConfigEntry energyShopEntry = shopsConfig.energy;

                // Checked first, so a bought targeted offer always falls back to the standard
                // list, even when a matching targeted entry exists.
                if (sessionService.DidBuyTargetedOffer)
                {
                    productCardConfigs = energyShopEntry.standard_offer;
                }
                else if (ShouldSelectTargetedOffersEntry(targetedOffersService, energyShopEntry))
                {
                    productCardConfigs = energyShopEntry.offers[targetedOffersService.TargetedOfferId];
                }
                else
                {
                    productCardConfigs = energyShopEntry.standard_offer;
                }
            }
        }

        private static bool ConfigHasEnergyShopEntry(ShopsConfig shopsConfig)
        {
            return shopsConfig != null && shopsConfig.energy != null;
        }

        private static bool ShouldSelectTargetedOffersEntry(ITargetedOffersService targetedOffersService, ShopConfigEntry shopsConfigShop)
        {
            return shopsConfigShop.offers != null && shopsConfigShop.offers.ContainsKey(targetedOffersService.TargetedOfferId);
        }

        public ProductCardConfig[] Cards()
        {
            if (productCardConfigs == null)
            {
                return new ProductCardConfig[0];
            }

            return productCardConfigs.Where(CanBeAdded).ToArray();
        }

        private bool CanBeAdded(ProductCardConfig productCardConfig)
        {
            EnergyProductCardType productCardType = productCardConfig.ProductCardType;

            // Cards whose type needs an id but whose id is -1 are dropped here, before the builder
            // would reject them again.
            if (NeedsMandatoryId(productCardType) && productCardConfig.id == -1)
            {
                Log.Warning(string.Format("Expected id to be set for {0}", productCardType));
                return false;
            }

            if (productCardType == EnergyProductCardType.free)
            {
                // Free cards are hidden in the first session, and whenever game data reports the
                // free refill as unavailable.
                if (sessionService.IsFirstSession || !gameStateService.GameData.IsTeoFreeRefillAvailable)
                {
                    return false;
                }
            }

            if (productCardType == EnergyProductCardType.unlimited)
            {
                // The two unlimited cards exclude each other. The paid card shows only when
                // IsFreeUnlimitedEnergy60Available is false, and the token card only when it is
                // true. Both are hidden while a booster token is running.
                return !energyManager.IsFreeUnlimitedEnergy60Available 
                    && !energyManager.IsBoosterTokenRunning();
            }

            if (productCardType == EnergyProductCardType.unlimited_token)
            {
                return energyManager.IsFreeUnlimitedEnergy60Available
                    && !energyManager.IsBoosterTokenRunning();
            }

            return true;
        }
        
        public static bool NeedsMandatoryId(EnergyProductCardType type)
        {
            switch (type)
            {
                case EnergyProductCardType.undefined:
                case EnergyProductCardType.wait_for_recharge:
                case EnergyProductCardType.unlimited_token:
                case EnergyProductCardType.ellarix:
                    return false;
                case EnergyProductCardType.regular:
                case EnergyProductCardType.unlimited:
                case EnergyProductCardType.two_for_one:
                case EnergyProductCardType.video:
                case EnergyProductCardType.free:
                    return true;
                // Any type not listed above defaults to requiring an id.
                default:
                    return true;
            }
        }
    }
}
