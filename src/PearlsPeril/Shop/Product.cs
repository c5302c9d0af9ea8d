/*
 * Store-side product data: id, localized texts, numeric price, currency code and display price.
 */
using UnityEngine.Purchasing;

namespace PearlsPeril.Shop
{

    public class Product
    {
        public string productId;
        public string title;
        public string description;
        public float priceAmount;
        public string currencyCode;
        public string priceText;
    }
}
