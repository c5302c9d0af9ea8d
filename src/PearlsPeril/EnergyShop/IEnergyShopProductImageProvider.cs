/*
 * Declares a lookup that returns an energy shop Sprite by its sprite name.
 */
namespace PearlsPeril.EnergyShop
{
    using UnityEngine;

    public interface IEnergyShopProductImageProvider
    {
        Sprite GetSprite(string spriteName);
    }
}
