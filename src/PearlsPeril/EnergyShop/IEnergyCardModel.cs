/*
 * Declares one energy shop card: its card type, targeted flag, sprite, cost and reward as Valuta,
 * purchasability, and an integer id from UniqueProductIdentifier.
 */
namespace PearlsPeril.EnergyShop
{
    using Config;
    using UnityEngine;

    public interface IEnergyCardModel
    {
        EnergyProductCardType ProductCardType { get; }
        bool TargettedOffer { get; }
        Sprite ProductCardSprite { get; }
        Valuta Cost { get; }
        Valuta Reward { get; }
        bool IsPurchaseable { get; }

        int UniqueProductIdentifier();
    }
}
