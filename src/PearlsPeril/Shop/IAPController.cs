/*
 * Runs the Unity IAP purchase flow. Init registers every configured product as a consumable and
 * starts UnityPurchasing with this object as listener. OnInitialized then passes the store
 * products to the model and fires OnProductsLoaded. A purchase started by PurchaseProduct comes
 * back through ProcessPurchase, which parses the receipt into a Transaction and verifies it,
 * through the backend or, in a local CI run, with a fixed response. The result then goes to
 * HandlePurchase, which tracks it, records the resolved transaction, grants items through the
 * HandlePurchase class and dispatches OnTransaction, and only after that is the pending purchase
 * confirmed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Alsanor.Coroutines;
using PearlsPeril.Backend;
using PearlsPeril.Config;
using PearlsPeril.Environment;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Purchasing;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.Services.ErrorAnalytics;

using TransactionResult = PearlsPeril.Shop.TransactionResult;

namespace PearlsPeril.Shop
{
    /// <summary>
    /// Fields read from the Unity receipt JSON. Payload holds the store-specific data that
    /// HandleTransaction parses a second time.
    /// </summary>
    public class Receipt
    {
        public string Store;
        public string TransactionID;
        public string Payload;
    }

    /// <summary>
    /// Shape of the string in Receipt.Payload. Its json becomes the transaction's receipt and its
    /// signature becomes the transaction's signature.
    /// </summary>
    public class GooglePayload
    {
        public string json = "{}";
        public string signature = "abc";

    }

    public class IAPController : IStoreListener, IIAPController
    {
        public PPSignal OnProductsLoaded { get; private set; }
        public PPSignal<TransactionResult> OnTransaction { get; private set; }
        public bool CanMakePayments { get; private set; }

        [Inject]
        public IContext context;
        [Inject]
        public IGameStateService gameStateService;
        [Inject]
        public SessionService sessionService;
        [Inject]
        public IIAPModel iapModel;
        [Inject]
        public TrackingService trackingService;
        [Inject]
        public IGeneralBackendService backendService;
        [Inject]
        public IEnvironment environment;
        [Inject]
        public FacebookService facebookService;
        [Inject]
        public IWooroutineRunner wooroutineRunner;
        [Inject]
        public HandlePurchase handlePurchase;

        /// <summary>
        /// Stays null until OnInitialized runs, and both PurchaseProduct and HandleVerification
        /// call into it.
        /// </summary>
        private IStoreController storeController;
        private IExtensionProvider extensions;

        /// <summary>
        /// Only the latest id is kept, so ProcessPurchase skips a repeat only when it directly
        /// follows the same transaction.
        /// </summary>
        private string lastTransactionId;

        public IAPController()
        {
            this.OnProductsLoaded = new PPSignal();
            this.OnTransaction = new PPSignal<TransactionResult>();
        }

        /// <summary>
        /// Call this before any purchase. The model gets the product list first so that
        /// OnInitialized can link store products to it.
        /// </summary>
        public void Init(ConfiguredProducts products)
        {
            this.iapModel.Init(products);

            var builder = ConfigurationBuilder.Instance(StandardPurchasingModule.Instance());

            foreach (var product in products)
            {
                builder.AddProduct(product.id, ProductType.Consumable);
            }

            UnityPurchasing.Initialize(this, builder);

            // A restart request sets the model's IsRestarting, and VerifyTransactionRoutine waits
            // while that flag is set.
            sessionService.onRestartNecessarySignal.AddListener(HandleRestart);
        }

        public void OnInitialized(IStoreController ctrl, IExtensionProvider ext)
        {
            this.storeController = ctrl;
            this.extensions = ext;
            this.iapModel.OnInit(this.storeController.products.all);

            this.OnProductsLoaded.Dispatch();
        }

        /// <summary>
        /// Tracks the failure reason and adds a breadcrumb. storeController stays unset.
        /// </summary>
        public void OnInitializeFailed(InitializationFailureReason error)
        {
            var parameters = new Dictionary<string, object>() { { TrackingParameters.REASON, error } };
            this.trackingService.Track("payment_details__store_init_failed", parameters);

            ErrorAnalytics.AddBreadcrumb(string.Format(iapControllerFailedInitialisation, error));
        }

        /// <summary>
        /// The tracking source is stored on the model, so every later payment-details event of this
        /// purchase carries it.
        /// </summary>
        public void PurchaseProduct(string productId, TrackingSource paymentDetailsTrackingSource)
        {
            iapModel.IAPTrackingSource = paymentDetailsTrackingSource;
            TrackPaymentDetails("payment_details__click_on_buy", productId);

            sessionService.OverrideNecessaryRestart = true;
            storeController.InitiatePurchase(productId);
        }

        /// <summary>
        /// Returns an empty string when the product has no sales config.
        /// </summary>
        private string GetSaleId(string productId)
        {
            ConfiguredProduct product = this.iapModel.GetConfiguredProduct(productId);
            string saleId = product.salesConfig == null ? string.Empty : product.salesConfig.sale_id;
            return saleId;
        }

        /// <summary>
        /// Always returns Pending, so the store keeps the purchase open until HandleVerification
        /// calls ConfirmPendingPurchase.
        /// </summary>
        public PurchaseProcessingResult ProcessPurchase(PurchaseEventArgs e)
        {
            var purchasedProduct = e.purchasedProduct;

            // Getting called multiple times, make sure to process the transactions only once.
            if (lastTransactionId != purchasedProduct.transactionID)
            {
                lastTransactionId = purchasedProduct.transactionID;
                HandleTransaction(purchasedProduct);
            }

            return PurchaseProcessingResult.Pending;
        }

        private void HandleTransaction(UnityEngine.Purchasing.Product product)
        {
            Receipt receipt = PPAdapters.Json.ToObject<Receipt>(product.receipt);

            // receiptInBase64 starts as the raw payload, but the next steps overwrite it with the
            // unescaped inner json.
            var transaction = new Transaction
            {
                transactionId = product.transactionID,
                productId = product.definition.id,
                receiptInBase64 = receipt.Payload
            };
            GooglePayload tmp = PPAdapters.Json.ToObject<GooglePayload>(receipt.Payload);

            // Removes runs of three backslashes, turns escaped quotes into plain quotes, and drops
            // the quotes around embedded objects so nested JSON sits inline rather than as a
            // quoted string.
            transaction.receiptInBase64 =  tmp.json.Replace("\\\\\\",string.Empty).Replace("\\\"", "\"").Replace("\"{", "{").Replace("}\"", "}");
            transaction.signature = tmp.signature;

            // Outside Android in the CI environment, verification is skipped and the fixed
            // response from GetFakeResponse is used.
            bool local = !this.environment.IsPlatform("android") && this.environment.IsEnvironment("ci");
            if (local)
            {
                VerifyReceiptResponse fake = GetFakeResponse();
                HandleVerification(fake, transaction, product);
            }
            else
            {
                // HandleVerification runs only when the verification coroutine completes.
                this.VerifyTransaction(transaction).OnComplete += (response => { this.HandleVerification(response.ReturnValue, transaction, product); });
            }
        }

        /// <summary>
        /// A successful, non-old response carrying one reservation with amount 1, so the local path
        /// runs the full Success booking.
        /// </summary>
        private VerifyReceiptResponse GetFakeResponse()
        {
            return new VerifyReceiptResponse()
            {
                success = true,
                reservations = new List<ResourceEntry>()
                {
                    new ResourceEntry()
                    {
                        amount = 1,
                        subtype = "550",
                        type = "iso_item"
                    }
                }

            };
        }

        /// <summary>
        /// The state stays FailedVerification unless the backend reports success. The pending
        /// purchase is confirmed whatever the outcome, and only after HandlePurchase has run.
        /// </summary>
        private void HandleVerification(VerifyReceiptResponse response, Transaction transaction, UnityEngine.Purchasing.Product product)
        {
            var state = TransactionResult.State.FailedVerification;
            var productId = transaction.productId;

            if (response.success)
            {
                // Voucher products do not mark the user as having bought during the session.
                if (!iapModel.IsVoucher(productId))
                {
                    gameStateService.GameData.UserBoughtDuringSession = true;
                }

                state = response.old_receipt ? TransactionResult.State.OldReceipt : TransactionResult.State.Success;
            }

            HandlePurchase(productId, state, response.reason, response.reservations);
            storeController.ConfirmPendingPurchase(product);
        }

        //VERIFY PURCHASE
        private Wooroutine<VerifyReceiptResponse> VerifyTransaction(Transaction transaction)
        {
            return wooroutineRunner.StartWooroutine<VerifyReceiptResponse>(VerifyTransactionRoutine(transaction));
        }

        /// <summary>
        /// Waits one frame at a time while a restart is in progress, then adds tracking data and
        /// calls the backend. The final yield hands over the backend's ReturnValue.
        /// </summary>
        IEnumerator VerifyTransactionRoutine(Transaction transaction)
        {
            while (iapModel.IsRestarting)
            {
                yield return null;
            }

            // Enrich transaction object with tracking data
            ConfiguredProduct product = this.iapModel.GetConfiguredProduct(transaction.productId);
            string orderId = ParseOrderid(transaction);
            transaction.trackingData = trackingService.CreatePaymentValidationTrackingData(product, orderId);

            Product unityProduct = product.storeProduct;
            ConfiguredProduct configuredProduct = this.iapModel.GetConfiguredProduct(unityProduct.productId);
            Wooroutine<VerifyReceiptResponse> verify = backendService.VerifyReceipt(transaction, unityProduct, configuredProduct);
            yield return verify;
            yield return verify.ReturnValue;
        }

        /// <summary>
        /// Store-side failures carry the failure reason as the message and no reservations.
        /// </summary>
        public void OnPurchaseFailed(UnityEngine.Purchasing.Product product, PurchaseFailureReason reason)
        {
            HandlePurchase(product.definition.id, TransactionResult.State.Failed, reason.ToString());
        }

        /// <summary>
        /// Maps each state to its tracking key. Failed and FailedVerification share one key, and
        /// Success and OldReceipt share another. Cancelled and Deferred have no entry.
        /// </summary>
        readonly IDictionary<TransactionResult.State, string> stateTrackingMap = new Dictionary<TransactionResult.State, string>()
        {
            { TransactionResult.State.Failed, "payment_details__fail_payment" },
            { TransactionResult.State.FailedVerification, "payment_details__fail_payment" },
            { TransactionResult.State.Initiated, "payment_details__initiated_payment" },
            { TransactionResult.State.Success, "payment_details__success_payment" },
            { TransactionResult.State.OldReceipt, "payment_details__success_payment" }
        };

        private const string iapControllerFailedInitialisation = "[IAPController] FAILED initialisation: {0}";

        private const string iapControllerFailedPurchase = "[IAPController] FAILED purchase: {0}";

        /// <summary>
        /// Works in a fixed order: track, add a breadcrumb (only for Failed), record the result as
        /// resolved (for Success and OldReceipt), grant items, then dispatch OnTransaction.
        /// Listeners therefore see the result only after items are booked.
        /// </summary>
        public void HandlePurchase(string productId, TransactionResult.State state, string reason, IList<ResourceEntry> reservations = null)
        {
            string breadcrumbMessage = string.Empty;
            bool shouldResolveTransaction = false;

            switch (state)
            {
                case TransactionResult.State.Failed:
                    breadcrumbMessage = iapControllerFailedPurchase;
                    break;
                case TransactionResult.State.Success:
                case TransactionResult.State.OldReceipt:
                    shouldResolveTransaction = true;
                    break;
            }

            TrackPaymentDetails(stateTrackingMap[state], productId, reason);

            if (breadcrumbMessage != string.Empty)
            {
                ErrorAnalytics.AddBreadcrumb(string.Format(breadcrumbMessage, reason));
            }

            TransactionResult result = new TransactionResult(productId, state, reason, reservations);

            if (shouldResolveTransaction)
            {
                iapModel.AddResolvedTransaction(result);
            }

            handlePurchase.Execute(state, productId, reservations);

            OnTransaction.Dispatch(result);
        }

        /// <summary>
        /// Sets the flag that makes VerifyTransactionRoutine wait before verifying.
        /// </summary>
        private void HandleRestart()
        {
            iapModel.IsRestarting = true;
        }

        /// <summary>
        /// Products the model does not know are not tracked. The sale id falls back to the
        /// product's currency_shop when there is no sales config.
        /// </summary>
        private void TrackPaymentDetails(string trackingKey, string productId, string errorReason = null)
        {
            ConfiguredProduct product = this.iapModel.GetConfiguredProduct(productId);
            if (product != null)
            {
                string saleId = product.salesConfig == null ? product.currency_shop : product.salesConfig.sale_id;
                string bundleId = product.id;
                float price = product.storeProduct.priceAmount;
                string currencyCode = product.storeProduct.currencyCode;

                this.trackingService.TrackPaymentDetails(trackingKey, this.iapModel.IAPTrackingSource, saleId, bundleId, price, currencyCode, errorReason);
            }
        }

        /// <summary>
        /// Uses productId when transactionId is null, and strips a leading "GPA." prefix, so
        /// "GPA.12-34" becomes "12-34".
        /// </summary>
        private string ParseOrderid(Transaction transaction)
        {
            string orderId = transaction.transactionId ?? transaction.productId;
            if (orderId.StartsWith("GPA."))
            {
                orderId = orderId.Substring("GPA.".Length);
            }
            return orderId;
        }
    }
}
