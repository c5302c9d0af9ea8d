/*
 * Holds a free energy card. The reward and id come from the config entry, and Cost is always
 * Valuta.none, so the executioner's CanPurchase returns true without charging anything.
 */
using UnityEngine;
using PearlsPeril.Config;

namespace PearlsPeril.EnergyShop
{
    public class EnergyForFreeModel : IEnergyCardModel
    {
        private readonly FreeEnergyConfigEntry config;

        public EnergyForFreeModel(FreeEnergyConfigEntry config, string amountText, bool targetedOffer, Sprite productCardSprite)
        {
            this.config = config;

            ProductCardType = EnergyProductCardType.free;
            TargettedOffer = targetedOffer;
            ProductCardSprite = productCardSprite;
            AmountText = amountText;
        }

        public Valuta Cost { get { return Valuta.none; } }
        public Valuta Reward { get { return config.reward; } }

        /// <summary>
        /// A config id of -1 makes the card unpurchasable, but the builder already rejects that id
        /// before it creates this model.
        /// </summary>
        public bool IsPurchaseable { get { return UniqueProductIdentifier() != -1; } }

        public int UniqueProductIdentifier()
        {
            return config.id;
        }

        public Sprite ProductCardSprite { get; private set; }
        public EnergyProductCardType ProductCardType { get; private set; }
        public bool TargettedOffer { get; private set; }
        public string AmountText { get; private set; }
    }
}
