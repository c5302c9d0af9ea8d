/*
 * Display data shared by shop item models: texts, an image and an abstract Id that item views
 * report when clicked.
 */
using UnityEngine;

namespace PearlsPeril.Shop
{
    public abstract class AShopItemViewModel
    {
        public string amountText;
        public Sprite productImage;
        public string priceText;

        public abstract string Id { get; }
    }
}
