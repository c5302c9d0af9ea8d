/*
 * Defines the contract a platform store implements for in-app purchases, plus the data types and
 * callbacks it uses. Callers supply one handler per event through write-only properties, pass init
 * data to Setup, and request purchases by product id. Loaded products and the result of the
 * product query are read back through products and queryState. The callbacks report loaded
 * products, each transaction outcome and native log output. ShouldFinishTransaction returns a
 * Promise<bool>, so the caller can decide asynchronously whether a transaction should be finished.
 */
using Promises;
using UnityEngine;

namespace Alsanor.InAppPurchase
{
    public interface IStore
    {
        /// <summary>
        /// The handler properties have setters only, so code using the interface cannot read back a
        /// handler or combine one with another through it.
        /// </summary>
        ProductsLoadedEventHandler ProductsLoadedEvent { set; }
        ShouldFinishTransactionEventEventHandler ShouldFinishTransactionEvent { set; }
        TransactionSucceededEventHandler TransactionSucceededEvent { set; }
        TransactionDeferredEventHandler TransactionDeferredEvent { set; }
        TransactionCancelledEventHandler TransactionCancelledEvent { set; }
        TransactionFailedEventHandler TransactionFailedEvent { set; }
        LogNativeMessageEventHandler LogNativeMessageEvent { set; }

        void Setup(StoreInitData data);
        void Purchase(string productId);

        Product[] products { get; }
        ProductQueryState queryState { get; }
    }

    public struct AppleProduct
    {
        public string productId;
        public string title;
        public string description;
        public float priceAmount;
        public string currencyCode;
        public string priceText;
    }

    public struct AppleTransaction
    {
        public string transactionId;
        public string productId;
        public string receiptInBase64;
    }

    public enum ProductQueryState
    {
        /// <summary>
        /// InProgress is set to 0, so a default-initialized ProductQueryState reads as InProgress,
        /// not None.
        /// </summary>
        InProgress = 0,
        Success,
        LessThanExpected,
        PaymentIsDisabled,
        Failed,
        None,
    }

    public enum TransactionErrorCode
    {
        /// <summary>
        /// The codes start at 1, so default(TransactionErrorCode), which is 0, matches no named
        /// member.
        /// </summary>
        ProductNotAvailable = 1,
        PaymentNotAllowed,
        ValidationError,
        Unknown,
    }

    public enum StoreId
    {
        /// <summary>
        /// UnknownStore is 0, so an unset StoreId defaults to it.
        /// </summary>
        UnknownStore = 0,
        AppleStore,
        GooglePlayStore,
    }

    public delegate void ProductsLoadedEventHandler(Product[] products, ProductQueryState state);
    /// <summary>
    /// The Promise&lt;bool&gt; result lets the handler answer later instead of deciding during the
    /// call.
    /// </summary>
    public delegate Promise<bool> ShouldFinishTransactionEventEventHandler(Transaction transaction);
    public delegate void TransactionSucceededEventHandler(string productId);
    public delegate void TransactionDeferredEventHandler(string productId);
    public delegate void TransactionCancelledEventHandler(string productId, string message);
    public delegate void TransactionFailedEventHandler(string productId, TransactionErrorCode errorCode, string message);
    public delegate void LogNativeMessageEventHandler(LogType level, string message);
}
