/*
 * Holds the configured products and links them to the store data that arrives on initialization.
 * Init must run first, because every lookup reads paymentBundlesConfig, and LINQ throws on a null
 * source. The model also finds the welcome offer by id substring, tells vouchers apart by a
 * substring, builds WebGL price texts, and keeps a list of resolved transactions for later pickup.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using UnityEngine.Purchasing;

namespace PearlsPeril.Shop
{
    public class IAPModel : IIAPModel
    {
        /// <summary>
        /// Matched with Contains, so any product id holding this text counts; CreateWelcomeOffer
        /// takes the first match.
        /// </summary>
        private const string WELCOME_OFFER_NAME = ".bundle1a";
        private const string VOUCHER = ".voucher.";

        private ConfiguredProducts paymentBundlesConfig;

        /// <summary>
        /// IAPController adds both Success and OldReceipt results here, but HasResolvedTransactions
        /// and GetNextResolvedTransaction look only at Success. OldReceipt entries stay in the list
        /// until they are removed.
        /// </summary>
        private readonly IList<TransactionResult> resolvedTransactions = new List<TransactionResult>();

        public bool HasResolvedTransactions
        {
            get { return this.resolvedTransactions.Any(t => t.state == TransactionResult.State.Success); }
        }

        /// <summary>
        /// First throws when there is no Success entry, so check HasResolvedTransactions first. The
        /// entry stays in the list until RemoveResolvedTransaction is called.
        /// </summary>
        public TransactionResult GetNextResolvedTransaction()
        {
            return this.resolvedTransactions.First(t => t.state == TransactionResult.State.Success);
        }

        /// <summary>
        /// True before Init, or after Init is given null.
        /// </summary>
        public bool PaymentsDisabled
        {
            get { return paymentBundlesConfig == null; }
        }

        /// <summary>
        /// Only products that OnInit or InitWebGlProducts linked to a store product.
        /// </summary>
        public ConfiguredProduct[] StoreProducts
        {
            get { return paymentBundlesConfig.Where(e => e.storeProduct != null).ToArray(); }
        }

        public bool IsSetup { get; private set; }
        public bool IsRestarting { get; set; }
        public string WelcomeOfferId { get; private set; }
        public TrackingSource IAPTrackingSource { get; set; }

        /// <summary>
        /// When no id matches, WelcomeOfferId keeps its previous value, which is null before the
        /// first match.
        /// </summary>
        private void CreateWelcomeOffer()
        {
            ConfiguredProduct e = this.paymentBundlesConfig.FirstOrDefault(b => b.id.Contains(WELCOME_OFFER_NAME));
            if (e != null)
            {
                this.WelcomeOfferId = e.id;
            }
        }

        public bool IsWelcomeOffer(string productId)
        {
            return productId == this.WelcomeOfferId;
        }

        public ConfiguredProduct GetWelcomeOfferProduct()
        {
            return GetConfiguredProduct(WelcomeOfferId);
        }

        public bool IsVoucher(string productId)
        {
            return productId.Contains(VOUCHER);
        }

        public void AddResolvedTransaction(TransactionResult transactionResult)
        {
            this.resolvedTransactions.Add(transactionResult);
        }

        public void RemoveResolvedTransaction(TransactionResult transactionResult)
        {
            this.resolvedTransactions.Remove(transactionResult);
        }

        /// <summary>
        /// Resets IsSetup to false until OnInit or InitWebGlProducts links the store data.
        /// </summary>
        public void Init(ConfiguredProducts products)
        {
            this.IAPTrackingSource = TrackingSource.FROM_UNKOWN;
            this.IsSetup = false;
            this.paymentBundlesConfig = products;
            CreateWelcomeOffer();
        }

        /// <summary>
        /// Store products with no configured counterpart are dropped, and configured products with
        /// no store product keep storeProduct null.
        /// </summary>
        public void OnInit(UnityEngine.Purchasing.Product[] unityProducts)
        {
            foreach (UnityEngine.Purchasing.Product unityProduct in unityProducts)
            {
                PearlsPeril.Shop.Product product = ParseUnityProduct(unityProduct);

                ConfiguredProduct configuredProduct = GetConfiguredProduct(product.productId);

                if (configuredProduct != null)
                {
                    configuredProduct.storeProduct = product;
                }
            }

            this.IsSetup = true;
        }

        /// <summary>
        /// priceAmount is not set here, so WebGL products keep 0 and only carry the text price and
        /// the user currency.
        /// </summary>
        public void InitWebGlProducts(ConfiguredProducts configuredProducts, FBPreferredCurrency currency)
        {
            foreach (var configuredProduct in configuredProducts)
            {
                PearlsPeril.Shop.Product product = new PearlsPeril.Shop.Product
                {
                    productId = configuredProduct.id,
                    currencyCode = currency.user_currency,
                    priceText = GetWebGLPriceText(configuredProduct.local_currency, currency),
                };

                configuredProduct.storeProduct = product;
            }

            this.IsSetup = true;
        }

        /// <summary>
        /// currencyMap keys are lowercase codes. Without an entry for the user's currency, the
        /// "usd" entry is converted, for example usd "4.99" with usd_exchange_inverse 0.9 gives
        /// "4.49 EUR". float.Parse uses the invariant culture; ToString("0.00") uses the current culture.
        /// </summary>
        public string GetWebGLPriceText(Dictionary<string, string> currencyMap, FBPreferredCurrency currency)
        {
            var userCurrency = currency.user_currency;

            // The map is searched by the lowercased code, but the culture lookup receives the code
            // as given.
            if (currencyMap.ContainsKey(userCurrency.ToLower()))
            {
                var validCurrency = AlsanorSystemLanguageExtensions.GetCultureInfoFromCurrencyCode(userCurrency);
                var price = float.Parse(currencyMap[userCurrency.ToLower()], CultureInfo.InvariantCulture);

                if (userCurrency == "MYR")
                {
                    // For Malaysian Ringgit, the "C"urrency symbol does not work
                    return $"{"RM"} {price.ToString("0,0.00", CultureInfo.InvariantCulture)}";
                }

                return price.ToString("C", validCurrency);
            }

            // Throws when the map has no "usd" entry.
            var baseUsdPrice = float.Parse(currencyMap["usd"], CultureInfo.InvariantCulture);
            return (baseUsdPrice * currency.usd_exchange_inverse).ToString("0.00") + " " + userCurrency;
        }

        private PearlsPeril.Shop.Product ParseUnityProduct(UnityEngine.Purchasing.Product unityProduct)
        {
            ProductMetadata unityMetadata = unityProduct.metadata;
            PearlsPeril.Shop.Product product = new PearlsPeril.Shop.Product();
            product.productId = unityProduct.definition.id;
            // localizedPrice is a decimal and is narrowed to float.
            product.priceAmount = (float)unityMetadata.localizedPrice;
            product.priceText = unityMetadata.localizedPriceString;
            product.currencyCode = unityMetadata.isoCurrencyCode;
            product.description = unityMetadata.localizedDescription;
            product.title = unityMetadata.localizedTitle;

            return product;
        }

        /// <summary>
        /// Returns the first product with this exact id, or null when none matches.
        /// </summary>
        public ConfiguredProduct GetConfiguredProduct(string productId)
        {
            return paymentBundlesConfig.FirstOrDefault(e => e.id == productId);
        }
    }


}
