/*
 * Turns the product card configs chosen by a provider into card models for the energy shop view.
 * Each config is routed by its card type to a factory method. That method looks up the matching
 * entry by id in the energy product config, picks a sprite key, and formats the amount and price
 * texts through the localization service. Types that need no extra data become generic models. A
 * config that fails validation, has no matching entry or has an unknown type yields null, and
 * BuildWith drops those, so the result holds only built cards in the provider's order.
 */
using System;
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.Localization;
using PearlsPeril.Shop.TargettedOffers;
using UnityEngine;
using Alsanor.Services.ErrorAnalytics;

namespace PearlsPeril.EnergyShop
{
    public class EnergyShopCardsBuilder
    {
        /// <summary>
        /// A single shared empty result for a null provider, so callers never receive null.
        /// </summary>
        private static readonly IEnergyCardModel[] Empty = new IEnergyCardModel[0];

        private readonly EnergyProductConfig energyProductConfig;
        private readonly ILocalizationService localizationService;
        private readonly IEnergyShopProductImageProvider energyShopProductImageProvider;

        public EnergyShopCardsBuilder(EnergyProductConfig energyProductConfig, ILocalizationService localizationService, IEnergyShopProductImageProvider energyShopProductImageProvider)
        {
            this.energyProductConfig = energyProductConfig;
            this.localizationService = localizationService;
            this.energyShopProductImageProvider = energyShopProductImageProvider;
        }

        public IEnergyCardModel[] BuildWith(IProductCardConfigProvider productCardConfigProvider)
        {
            if (productCardConfigProvider == null)
            {
                return Empty;
            }

            // Where removes the nulls returned by the factory methods; three configs, one of them
            // with an unknown type, give a two-card array.
            return productCardConfigProvider.Cards().Select(ParseProductCardConfig).Where(cardConfig => cardConfig != null).ToArray();
        }

        private IEnergyCardModel ParseProductCardConfig(ProductCardConfig productCardConfig)
        {
            EnergyProductCardType productCardType = productCardConfig.ProductCardType;
            switch (productCardType)
            {
                case EnergyProductCardType.regular:
                    return CreateRegularEnergyCard(productCardConfig);
                case EnergyProductCardType.two_for_one:
                    return Create2For1Card(productCardConfig);
                case EnergyProductCardType.free:
                    return CreateEnergyForFreeModel(productCardConfig);
                case EnergyProductCardType.unlimited:
                    return CreateUnlimitedEnergyModel(productCardConfig);
                case EnergyProductCardType.video:
                    return CreateVideoCard(productCardConfig);
                case EnergyProductCardType.wait_for_recharge:
                case EnergyProductCardType.unlimited_token:
                case EnergyProductCardType.ellarix:
                    // These types need no config lookup. The generic model's id is always -1, so
                    // these cards are built but cannot be purchased through the executioner.
                    return new GenericEnergyCardModel(productCardType, productCardConfig.targetedOffer);
                default:
                    // Unknown types are logged and return null, so BuildWith skips them instead of
                    // failing.
                    Log.Warning(string.Format("Failed to create a CardConfig for product {0} with id {1}", (object)productCardConfig.product, (object)productCardConfig.id));
                    return null;
            }
        }

        private IEnergyCardModel CreateVideoCard(ProductCardConfig productCardConfig)
        {
            if (ValidateProductId(productCardConfig))
            {
                // SingleOrDefault returns null when no entry has the id and throws when two
                // entries share it, so ids must be unique within each config list.
                VideoAdEnergyConfigEntry videoCardConfig = energyProductConfig.video.SingleOrDefault(p => p.id == productCardConfig.id);

                if (videoCardConfig != null)
                {
                    string id = "Targeted_offers_video_ads";
                    // Every video card uses this one sprite key.
                    Sprite productCardSprite = energyShopProductImageProvider.GetSprite(id);
                    string amount = NumberFormattedAmount(videoCardConfig.reward.amount);
                    return new EnergyVideoCardModel(videoCardConfig, amount, productCardConfig.targetedOffer, productCardSprite);
                }
            }

            return null;
        }

        private IEnergyCardModel CreateUnlimitedEnergyModel(ProductCardConfig productCardConfig)
        {
            // Both checks run before the id is validated, so an id of -1 still reaches the booster
            // token lookups.
            bool isBoosterToken = GameState.BoosterTokenId.Contains(productCardConfig.id);
            bool isUnlimitedEnergyToken = GameState.BoosterTokenId.IdToType(productCardConfig.id) == BoosterTokens.BoosterTokenType.UNLIMITED_ENERGY;

            if (ValidateProductId(productCardConfig))
            {
                if (isBoosterToken)
                {
                    if (isUnlimitedEnergyToken)
                    {
                        // This lookup is reached only for a set id that is a booster token of the
                        // unlimited energy type.
                        UnlimitedEnergyConfigEntry unlimitedEnergyConfigEntry = energyProductConfig.unlimited.SingleOrDefault(p => p.id == productCardConfig.id);
                        if (unlimitedEnergyConfigEntry != null)
                        {
                            string priceText = localizationService.FormatNumber(unlimitedEnergyConfigEntry.cost.amount);
                            // No sprite is passed, so the unlimited card model's sprite is null.
                            return new EnergyUnlimitedCardModel(unlimitedEnergyConfigEntry, priceText, productCardConfig.targetedOffer, null);
                        }
                    }
                }
            }
            return null;
        }

        private IEnergyCardModel CreateEnergyForFreeModel(ProductCardConfig productCardConfig)
        {
            if (ValidateProductId(productCardConfig))
            {
                FreeEnergyConfigEntry freeEnergyConfigEntry = energyProductConfig.free.SingleOrDefault(p => p.id == productCardConfig.id);
                if (freeEnergyConfigEntry != null)
                {
                    string id = "Targeted_offers_gift";
                    Sprite productCardSprite = energyShopProductImageProvider.GetSprite(id);
                    string amountText = NumberFormattedAmount(freeEnergyConfigEntry.reward.amount);
                    return new EnergyForFreeModel(freeEnergyConfigEntry, amountText, productCardConfig.targetedOffer, productCardSprite);
                }
            }

            return null;
        }

        private IEnergyCardModel CreateRegularEnergyCard(ProductCardConfig productCardConfig)
        {
            if (ValidateProductId(productCardConfig))
            {
                RegularEnergyConfigEntry regularEnergyConfigEntry = energyProductConfig.regular.SingleOrDefault(p => p.id == productCardConfig.id);

                if (regularEnergyConfigEntry != null)
                {
                    // The sprite key comes from the entry's icon index; index 2 gives
                    // "energy-pack-2".
                    string id = string.Format("energy-pack-{0}", regularEnergyConfigEntry.iconIndex);
                    Sprite productCardSprite = energyShopProductImageProvider.GetSprite(id);
                    string amountText = NumberFormattedAmount(regularEnergyConfigEntry.reward.amount);
                    // The price is a bare formatted number, while the amount text carries the "+"
                    // prefix and the localized energy name.
                    string priceText = localizationService.FormatNumber(regularEnergyConfigEntry.cost.amount);

                    return new EnergyPackCardModel(regularEnergyConfigEntry, amountText, priceText, productCardConfig.targetedOffer, productCardSprite);
                }
            }

            return null;
        }

        private IEnergyCardModel Create2For1Card(ProductCardConfig productCardConfig)
        {
            if (ValidateProductId(productCardConfig))
            {
                TwoForOneEnergyConfigEntry twoForOneEnergyConfigEntry = energyProductConfig.two_for_one.SingleOrDefault(p => p.id == productCardConfig.id);

                if (twoForOneEnergyConfigEntry != null)
                {
                    // Two-for-one sprites are keyed by the entry id; id 7 gives
                    // "Targeted_offers_2x1-7".
                    string id = string.Format("Targeted_offers_2x1-{0}", twoForOneEnergyConfigEntry.id);
                    Sprite productCardSprite = energyShopProductImageProvider.GetSprite(id);
                    string amountText = NumberFormattedAmount(twoForOneEnergyConfigEntry.reward.amount);
                    // The old amount is half the reward, truncated toward zero; a reward of 25
                    // gives 12.5 and then 12.
                    int oldAmount = (int)(twoForOneEnergyConfigEntry.reward.amount * 0.5f);
                    string oldAmountText = NumberFormattedAmount(oldAmount);
                    string priceText = localizationService.FormatNumber(twoForOneEnergyConfigEntry.cost.amount);

                    return new Energy2For1CardModel(twoForOneEnergyConfigEntry, amountText, oldAmountText, priceText, productCardConfig.targetedOffer, productCardSprite);
                }
            }

            return null;
        }

        private bool ValidateProductId(ProductCardConfig productCardConfig)
        {
            // An id of -1 marks an unset id. Every factory here calls this check before its
            // lookup.
            if (productCardConfig.id == -1)
            {
                Log.Warning(string.Format("{0}:{1} requires the id to be set. No lookup can be performed otherwise.", productCardConfig.ProductCardType, productCardConfig.product));
                return false;
            }

            return true;
        }

        private string NumberFormattedAmount(int amount)
        {
            // Produces "+ {formatted amount} {localized energy name}", the same shape the
            // executioner uses for its success text.
            return string.Format("+ {0} {1}", localizationService.FormatNumber(amount), localizationService.GetTextForResource(GameState.ResourceType.Currency, GameState.CurrencyId.ENERGY));
        }
    }
}
