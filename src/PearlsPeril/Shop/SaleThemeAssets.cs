/*
 * An icon sprite and a character sprite for a sale.
 */
using UnityEngine;

namespace PearlsPeril.Shop
{
    public class SaleThemeAssets
    {
        public Sprite icon;
        public Sprite character;
    }
}
