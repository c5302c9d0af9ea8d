/*
 * Holds one two-for-one energy offer for the shop. Cost, reward and id are read straight from the
 * config entry, while the display texts and sprite are stored exactly as the cards builder
 * prepared them. The type is fixed to two_for_one, and the card counts as purchasable unless its
 * config id is -1.
 */
using UnityEngine;
using PearlsPeril.Config;

namespace PearlsPeril.EnergyShop
{
    public class Energy2For1CardModel : IEnergyCardModel
    {
        private readonly TwoForOneEnergyConfigEntry config;

        public Energy2For1CardModel(TwoForOneEnergyConfigEntry config, string newAmountText, string oldAmountText, string priceText, bool isTargetedOffer, Sprite sprite)
        {
            this.config = config;
            ProductCardSprite = sprite;
            NewAmountText = newAmountText;
            OldAmountText = oldAmountText;
            PriceText = priceText;
            TargettedOffer = isTargetedOffer;
        }

        public Valuta Cost { get { return config.cost; } }
        public Valuta Reward { get { return config.reward; } }

        public bool IsPurchaseable { get { return UniqueProductIdentifier() != -1; } }

        public int UniqueProductIdentifier()
        {
            return config.id;
        }

        public EnergyProductCardType ProductCardType { get { return EnergyProductCardType.two_for_one; } }
        public Sprite ProductCardSprite { get; private set; }
        public bool TargettedOffer { get; private set; }

        public string NewAmountText { get; private set; }
        /// <summary>
        /// The builder fills this with half the reward, truncated; a reward of 25 gives 12.
        /// </summary>
        public string OldAmountText { get; private set; }
        public string PriceText { get; private set; }
    }
}
