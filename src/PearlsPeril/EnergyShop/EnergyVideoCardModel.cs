/*
 * Holds a video energy card. The reward and id come from the config entry, Cost is always
 * Valuta.none and the type is fixed to video. Because the cost is none, the executioner's
 * CanPurchase returns true for this card without charging anything.
 */
using UnityEngine;
using PearlsPeril.Config;

namespace PearlsPeril.EnergyShop
{
    public class EnergyVideoCardModel : IEnergyCardModel
    {
        private readonly VideoAdEnergyConfigEntry config;

        public EnergyVideoCardModel(VideoAdEnergyConfigEntry config, string amountText, bool isTargetedOffer, Sprite sprite)
        {
            this.config = config;

            AmountText = amountText;
            TargettedOffer = isTargetedOffer;
            ProductCardSprite = sprite;
        }

        public Valuta Cost { get { return Valuta.none; } }
        public Valuta Reward { get { return config.reward; } }

        public bool IsPurchaseable { get { return UniqueProductIdentifier() != -1; } }

        public int UniqueProductIdentifier()
        {
            return config.id;
        }
        
        public EnergyProductCardType ProductCardType { get { return EnergyProductCardType.video; } }
        public Sprite ProductCardSprite { get; private set; }
        public bool TargettedOffer { get; private set; }
        public string AmountText { get; private set; }
    }
}
