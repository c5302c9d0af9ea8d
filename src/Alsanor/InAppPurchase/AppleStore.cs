/*
 * iOS store that drives a native plugin through P/Invoke calls into the app binary and turns the
 * plugin's callbacks into the base class events. The constructor marks the store PaymentIsDisabled
 * when the device cannot make payments. initialize registers the receiving GameObject name, sets
 * the state to InProgress and requests the product ids. Product and transaction details come back
 * from native code as JSON and are parsed into Product and Transaction objects, the latter with
 * price tracking fields. Each native call is wrapped in a protected virtual method so that a
 * subclass can replace it.
 */
using UnityEngine;
using System.Threading;
using System.Runtime.InteropServices;
using System;
using Promises;
using Alsanor.Foundation.Json;

namespace Alsanor.InAppPurchase
{

  public class AppleStore : AbstractStore
  {
    /// <summary>
    /// Error codes as they appear after the '|' in the argument to TransactionFailed.
    /// </summary>
    private const string TRANSACTION_ERROR_NOT_AVAILABLE = "1";
    private const string TRANSACTION_ERROR_NOT_ALLOWED = "2";

    /// <summary>
    /// Sent with every payment request; taken from the init data in initialize.
    /// </summary>
    protected string _appUserName;

    /// <summary>
    /// Raw values returned by productsLoadedStatus, which setQueryState maps to ProductQueryState.
    /// </summary>
    private enum QueryState
    {
      Success = 0,
      LessThanExpected = 1,
      Error = 2
    };

    [DllImport("__Internal")]
    private static extern void ios_setVerboseLogging(bool verbose);

    [DllImport("__Internal")]
    public static extern void setGameObjectName(string gameObjectName);

    [DllImport("__Internal")]
    public static extern bool canMakePayments();

    [DllImport("__Internal")]
    public static extern void getProducts(string[] productIds, int count);

    [DllImport("__Internal")]
    public static extern void addPayment(string productId, int quantity, string appUserName);

    [DllImport("__Internal")]
    public static extern void finishTransaction(string transactionId);

    [DllImport("__Internal")]
    public static extern int productsLoadedStatus();

    [DllImport("__Internal")]
    public static extern string productForId(string productId);

    [DllImport("__Internal")]
    public static extern string transactionDataForId(string transactionId);

    /// <summary>
    /// When payments are off the state becomes PaymentIsDisabled, so Purchase refuses every
    /// product. canMakePaymentsNative is virtual, so an override runs here before the subclass
    /// constructor body.
    /// </summary>
    public AppleStore(string gameObjectName) : base(gameObjectName)
    {
      if (!canMakePaymentsNative())
      {
        _queryState = ProductQueryState.PaymentIsDisabled;
      }
    }

    /// <summary>
    /// Polls once a second until the state leaves None, which happens once initialize runs or the
    /// constructor finds payments disabled. An error during the wait is rescued to true, so
    /// handling still goes ahead. The transaction is then fetched and validated, and a failed
    /// validation promise counts as false. On true the native transaction is finished before the
    /// success event is raised. On false the failed event is raised with ValidationError and the
    /// transaction is left unfinished.
    /// </summary>
    public void TransactionSucceeded(string transactionId)
    {
      Promise.WithAction(() =>
      {
        while (_queryState == ProductQueryState.None)
        {
          Thread.Sleep(1000);
        }

        return true;
      }).Rescue((error) =>
      {
        return true;
      }).QueueOnMainThread((_notImportant) =>
      {
        var transaction = transactionDataForIdNative(transactionId);
        OnShouldFinishTransaction(transaction).Rescue((error) =>
        {
          return false;
        }).QueueOnMainThread((result) =>
        {
          if (result)
          {
            finishTransactionNative(transactionId);
            OnTransactionSucceeded(transaction.productId);
          } else {
            OnTransactionFailed(transaction.productId, TransactionErrorCode.ValidationError, string.Empty);
          }
        });

      });
    }

    public void TransactionDeferred(string productId)
    {
      OnTransactionDeferred(productId);
    }

    /// <summary>
    /// The native cancellation carries no message, so a fixed one is passed on.
    /// </summary>
    public void TransactionCancelled(string productId)
    {
      OnTransactionCancelled(productId, "Transaction Cancelled");
    }

    /// <summary>
    /// Expects "productId|code" with at least one '|'. For example, "gems|1" reports
    /// ProductNotAvailable for "gems", and "gems|7" reports Unknown.
    /// </summary>
    public void TransactionFailed(string productIdAndErrorCode)
    {
      string[] productIdAndErrorCodeComponents = productIdAndErrorCode.Split('|');

      TransactionErrorCode errorCode;
      string message;
      if (productIdAndErrorCodeComponents[1].Equals(TRANSACTION_ERROR_NOT_AVAILABLE))
      {
        errorCode = TransactionErrorCode.ProductNotAvailable;
        message = "Product not available";
      }
      else if (productIdAndErrorCodeComponents[1].Equals(TRANSACTION_ERROR_NOT_ALLOWED))
      {
        errorCode = TransactionErrorCode.PaymentNotAllowed;
        message = "Payment not allowed";
      }
      else
      {
        errorCode = TransactionErrorCode.Unknown;
        message = "Unknown reason";
      }

      OnTransactionFailed(productIdAndErrorCodeComponents[0], errorCode, message);
    }

    /// <summary>
    /// Clears the products and sets InProgress before requesting them, so Purchase is refused until
    /// ProductsLoaded runs.
    /// </summary>
    protected override void initialize(StoreInitData data)
    {
      setGameObjectNameNative(_gameObjectName);
      _queryState = ProductQueryState.InProgress;
      _appUserName = data.appUserName;
      _products = null;
      getProductsNative(data.productIds, data.productIds.Length);
    }

    /// <summary>
    /// Always requests a quantity of 1.
    /// </summary>
    protected override void makePurchase(string productId)
    {
      addPaymentNative(productId, 1, _appUserName);
    }

    protected override int getInternalQueryState()
    {
      return productsLoadedStatusNative();
    }

    /// <summary>
    /// 0 maps to Success, 1 to LessThanExpected, and any other value, including 2, maps to Failed.
    /// </summary>
    protected override void setQueryState(int internalQueryState)
    {
      var state = (QueryState)internalQueryState;
      if (state == QueryState.LessThanExpected)
      {
        _queryState = ProductQueryState.LessThanExpected;
      }
      else if (state == QueryState.Success)
      {
        _queryState = ProductQueryState.Success;
      }
      else
      {
        _queryState = ProductQueryState.Failed;
      }
    }

    protected override Product getProductForId(string productId)
    {
      return productForIdNative(productId);
    }

    // -------------------------------------------------
    // native functions
    // -------------------------------------------------
    public static void SetVerboseLogging(bool verbose)
    {
      ios_setVerboseLogging(verbose);
    }

    protected virtual void setGameObjectNameNative(string gameObjectName)
    {
      setGameObjectName(gameObjectName);
    }

    protected virtual bool canMakePaymentsNative()
    {
      return canMakePayments();
    }

    protected virtual void getProductsNative(string[] productIds, int count)
    {
      getProducts(productIds, count);
    }

    protected virtual void addPaymentNative(string productId, int quantity, string appUserName)
    {
      addPayment(productId, quantity, appUserName);
    }

    protected virtual void finishTransactionNative(string transactionId)
    {
      finishTransaction(transactionId);
    }

    protected virtual int productsLoadedStatusNative()
    {
      return productsLoadedStatus();
    }

    /// <summary>
    /// Parses the JSON the plugin returns for one product; priceAmount is read as a number, while
    /// priceText keeps the store's formatted string.
    /// </summary>
    protected virtual Product productForIdNative(string productId)
    {
      var productDataJSONString = productForId(productId);

      JSONNode productData = JSON.Deserialize(productDataJSONString);

      Product product = new Product();
      product.productId = productData.GetString("productId");
      product.title = productData.GetString("title");
      product.description = productData.GetString("description");
      product.priceAmount = productData.GetFloat("priceAmount");
      product.priceText = productData.GetString("priceText");
      product.currencyCode = productData.GetString("currencyCode");

      return product;
    }

    /// <summary>
    /// Builds the transaction from the plugin's JSON and adds tracking data from the product's
    /// details. The price is formatted with the en-US culture and no group separator, so the
    /// decimal mark is '.' whatever the device locale. The micros value is the amount times one
    /// million, truncated to a long, so 2.5 gives "2500000".
    /// </summary>
    protected virtual Transaction transactionDataForIdNative(string transactionId)
    {
      var transaction = new Transaction();
      var transactionData = transactionDataForId(transactionId);

      JSONNode transactionDataJSON = JSON.Deserialize(transactionData);

      transaction.productId = transactionDataJSON.GetString("productId");
      transaction.transactionId = transactionDataJSON.GetString("transactionId");
      transaction.receiptInBase64 = transactionDataJSON.GetString("receiptInBase64");
      transaction.storeId = StoreId.AppleStore;

      var productData = getProductForId(transaction.productId);
      var culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
      culture.NumberFormat.NumberGroupSeparator = string.Empty;
      transaction.trackingData["price"] = productData.priceAmount.ToString(culture);
      transaction.trackingData["currency"] = productData.currencyCode;
      transaction.trackingData["price_currency_code"] = productData.currencyCode;
      transaction.trackingData["price_amount_micros"] = ((long)(productData.priceAmount * 1000000)).ToString();

      return transaction;
    }
  }
}
