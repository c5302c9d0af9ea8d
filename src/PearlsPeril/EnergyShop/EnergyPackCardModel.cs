/*
 * Holds a regular paid energy pack. Cost, reward and id are read from the config entry on each
 * access, and the formatted amount, price and sprite are stored as the builder passed them. For
 * such a card, the executioner's CanPurchase pays the cost through the resource manager, and
 * Purchase then grants the reward and opens the success scene.
 */
using UnityEngine;
using PearlsPeril.Config;

namespace PearlsPeril.EnergyShop
{
    public class EnergyPackCardModel : IEnergyCardModel
    {
        private readonly RegularEnergyConfigEntry config;

        public EnergyPackCardModel(RegularEnergyConfigEntry config, string amountText, string priceText, bool isTargetedOffer, Sprite productCardSprite)
        {
            this.config = config;

            ProductCardType = EnergyProductCardType.regular;
            AmountText = amountText;
            PriceText = priceText;
            TargettedOffer = isTargetedOffer;
            ProductCardSprite = productCardSprite;
        }

        public Valuta Cost { get { return config.cost; } }

        public Valuta Reward { get { return config.reward; } }

        public bool IsPurchaseable { get { return UniqueProductIdentifier() != -1; } }

        public int UniqueProductIdentifier()
        {
            return config.id;
        }

        public Sprite ProductCardSprite { get; private set; }
        public EnergyProductCardType ProductCardType { get; protected set; }
        public bool TargettedOffer { get; private set; }
        public string AmountText { get; private set; }
        public string PriceText { get; private set; }
    }
}
