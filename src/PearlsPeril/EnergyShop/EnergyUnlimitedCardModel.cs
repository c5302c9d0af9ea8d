/*
 * Holds a paid unlimited energy card. Its cost and id come from the config entry, and the
 * executioner grants the id as a booster token on purchase. Reward is always Valuta.none, so a
 * purchase adds only that token and opens no success scene.
 */
using UnityEngine;
using PearlsPeril.Config;

namespace PearlsPeril.EnergyShop
{
    public class EnergyUnlimitedCardModel : IEnergyCardModel
    {
        private readonly UnlimitedEnergyConfigEntry config;

        public EnergyUnlimitedCardModel(UnlimitedEnergyConfigEntry config, string priceText, bool isTargetedOffer, Sprite productCardSprite)
        {
            this.config = config;

            ProductCardType = EnergyProductCardType.unlimited;
            PriceText = priceText;
            TargettedOffer = isTargetedOffer;
            ProductCardSprite = productCardSprite;
        }

        public Valuta Cost { get { return config.cost; } }

        public Valuta Reward { get { return Valuta.none; } }

        public bool IsPurchaseable { get { return UniqueProductIdentifier() != -1; } }

        public int UniqueProductIdentifier()
        {
            return config.id;
        }

        public Sprite ProductCardSprite { get; private set; }
        public EnergyProductCardType ProductCardType { get; protected set; }
        public bool TargettedOffer { get; private set; }
        public string PriceText { get; private set; }
    }
}
