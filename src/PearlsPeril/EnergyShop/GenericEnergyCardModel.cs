/*
 * Serves the card types that need no config lookup. Cost and Reward are always none and the id is
 * always -1, so IsPurchaseable is false. As a result the executioner's CanPurchase returns false
 * and its Purchase does nothing for these cards.
 */
using UnityEngine;
using PearlsPeril.Config;


namespace PearlsPeril.EnergyShop
{
    /// <summary>
    /// Model that is used when we do not need any additional information in the View.
    /// </summary>
    public class GenericEnergyCardModel : IEnergyCardModel
    {
        /// <summary>
        /// The sprite defaults to null, and the builder never passes one.
        /// </summary>
        public GenericEnergyCardModel(EnergyProductCardType productCardType, bool targetOffer, Sprite productCardSprite = null)
        {
            ProductCardType = productCardType;
            ProductCardSprite = productCardSprite;
            TargettedOffer = targetOffer;
        }

        public Valuta Cost { get { return Valuta.none; } }
        public Valuta Reward { get { return Valuta.none; } }
        public bool IsPurchaseable { get { return UniqueProductIdentifier() != -1; } }

        public int UniqueProductIdentifier()
        {
            return -1;
        }

        public bool TargettedOffer { get; private set; }
        public Sprite ProductCardSprite { get; private set; }
        public EnergyProductCardType ProductCardType { get; private set; }
    }
}
