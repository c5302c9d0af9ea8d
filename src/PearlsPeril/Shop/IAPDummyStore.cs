/*
 * A store controller whose every method does nothing. Its products property is never assigned
 * here, so it stays null.
 */
using System;
using System.Collections.Generic;
using UnityEngine.Purchasing;

namespace PearlsPeril.Shop
{
    public class IAPDummyStore : IStoreController
    {
        public IAPDummyStore() {}

        /// <summary>
        /// The overloads that take Product use PearlsPeril.Shop.Product; the others use the Unity
        /// Purchasing type.
        /// </summary>
        public void InitiatePurchase(Product product, string payload) { }
        public void InitiatePurchase(UnityEngine.Purchasing.Product product, string payload) { }

        public void InitiatePurchase(string productId, string payload) { }
        public void InitiatePurchase(UnityEngine.Purchasing.Product product) { }

        public void InitiatePurchase(Product product) { }
        public void InitiatePurchase(string productId) { }
        public void FetchAdditionalProducts(HashSet<ProductDefinition> products, Action successCallback, Action<InitializationFailureReason> failCallback) { }
        public void ConfirmPendingPurchase(UnityEngine.Purchasing.Product product) { }

        public void ConfirmPendingPurchase(Product product) { }

        public ProductCollection products { get; private set; }
    }
}
