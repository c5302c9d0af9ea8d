/*
 * Declares the in-app purchase model: resolved transactions read one at a time, payment, setup and
 * restart state, welcome-offer and voucher checks, and product lookup. Products come from
 * configured products together with the store's product array through OnInit, or from WebGL
 * initialization with a preferred currency.
 */
using PearlsPeril.Config;
using PearlsPeril.Tracking;

namespace PearlsPeril.Shop
{
    using Shared;
    using UnityEngine.Purchasing;

    public interface IIAPModel
    {
        bool HasResolvedTransactions { get; }
        TransactionResult GetNextResolvedTransaction();
        void AddResolvedTransaction(TransactionResult transactionResult);
        void RemoveResolvedTransaction(TransactionResult transactionResult);

        bool PaymentsDisabled { get; }
        ConfiguredProduct[] StoreProducts { get; }

        bool IsSetup { get; }
        /// <summary>
        /// IsRestarting and IAPTrackingSource are the only settable properties here.
        /// </summary>
        bool IsRestarting { get; set; }
        string WelcomeOfferId { get; }
        TrackingSource IAPTrackingSource { get; set; }

        bool IsWelcomeOffer(string productId);
        ConfiguredProduct GetWelcomeOfferProduct();
        bool IsVoucher(string productId);

        void Init(ConfiguredProducts products);
        void OnInit(UnityEngine.Purchasing.Product[] unityProducts);
        void InitWebGlProducts(ConfiguredProducts configuredProducts, FBPreferredCurrency currency);
        string GetWebGLPriceText(System.Collections.Generic.Dictionary<string, string> currencyMap, FBPreferredCurrency currency);

        ConfiguredProduct GetConfiguredProduct(string productId);
    }
}
