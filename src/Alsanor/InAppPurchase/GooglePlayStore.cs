/*
 * Android store that calls a Java bridge class through AndroidJavaClass static methods and handles
 * the bridge's callbacks. Initialize sends the product ids, the receiving GameObject name and the
 * public key. Product data, the query state and purchase results come back as JSON strings or
 * integers. A purchase is validated first and only then consumed on the Java side. Success is
 * reported separately when the bridge calls TransactionSucceeded, which also clears the validated
 * entry.
 */
using UnityEngine;
using System;
using Promises;
using Alsanor.Foundation.Json;

namespace Alsanor.InAppPurchase {

  public class GooglePlayStore : AbstractStore {
    private const string TRANSACTION_ERROR_NOT_AVAILABLE = "1";
    private const string TRANSACTION_ERROR_NOT_ALLOWED = "2";
    protected AndroidJavaClass androidNative = new AndroidJavaClass("com.alsanor.androidstore.UnityBridge");

    /// <summary>
    /// Raw state values from GetProductQueryState: NotInitialized is -1 and the rest count up from
    /// 0, so Success is 1 and Failed is 4.
    /// </summary>
    enum QueryState {
      NotInitialized = -1,
      InProgress,
      Success,
      LessThanExpected,
      PaymentIsDisabled,
      Failed
    }

    public GooglePlayStore(string gameObjectName) : base(gameObjectName) {
    }

    /// <summary>
    /// Builds the transaction and runs validation. A rejected or failed validation raises the
    /// failed event with ValidationError. An accepted one only asks the bridge to consume the
    /// purchase and raises no success event here.
    /// </summary>
    public void PaymentSucceeded(string purchaseJson) {
      var transaction = getTransaction(purchaseJson);
      OnShouldFinishTransaction(transaction).Rescue((error) => {
        return false;
      }).QueueOnMainThread((result) => {
        if (result) {
          androidNative.CallStatic("ConsumePurchase", transaction.productId);
        } else {
          OnTransactionFailed(transaction.productId, TransactionErrorCode.ValidationError, "Validation Error");
        }
      });
    }

    public void TransactionSucceeded(string productId) {
      OnTransactionSucceeded(productId);
    }

    /// <summary>
    /// receiptInBase64 carries the raw purchase JSON, and the signature is the bridge's last
    /// purchase signature. When orderId is missing or empty, the id becomes purchaseTime followed
    /// by productId, so "12345" and "gems" give "12345gems".
    /// </summary>
    private Transaction getTransaction(string purchaseJson) {
      var transaction = new Transaction();
      JSONNode purchasejsonValues = JSON.Deserialize(purchaseJson);
      transaction.productId = (string)purchasejsonValues["productId"];
      transaction.transactionId = (string)purchasejsonValues["orderId"];
      transaction.receiptInBase64 = purchaseJson;
      transaction.signature = androidNative.CallStatic<String>("GetLastPurchaseSignature");
      transaction.storeId = StoreId.GooglePlayStore;

      var productData = getProductForId(transaction.productId);
      if (String.IsNullOrEmpty(transaction.transactionId)) {
        var missingOrderID = (string)purchasejsonValues["purchaseTime"] + transaction.productId;
        transaction.transactionId = missingOrderID;
      }
      var culture = System.Globalization.CultureInfo.CreateSpecificCulture("en-US");
      culture.NumberFormat.NumberGroupSeparator = string.Empty;
      transaction.trackingData["price"] = productData.priceAmount.ToString(culture);
      transaction.trackingData["currency"] = productData.currencyCode;
      transaction.trackingData["price_currency_code"] = productData.currencyCode;
      transaction.trackingData["price_amount_micros"] = productData.priceAmountMicros;
      return transaction;
    }

    /// <summary>
    /// Expects JSON with "sku" and "message" keys; TransactionFailed below reads the same shape and
    /// always reports Unknown.
    /// </summary>
    public void TransactionCancelled(string productIdAndMessage) {
      JSONNode purchaseCancellationjsonValues = JSON.Deserialize(productIdAndMessage);
      OnTransactionCancelled(purchaseCancellationjsonValues.GetString("sku"), purchaseCancellationjsonValues.GetString("message"));
    }

    public void TransactionFailed(string productIdAndMessage) {
      JSONNode purchasejsonValues = JSON.Deserialize(productIdAndMessage);
      OnTransactionFailed(purchasejsonValues.GetString("sku"), TransactionErrorCode.Unknown, purchasejsonValues.GetString("message"));
    }

    protected override void initialize(StoreInitData data) {
      androidNative.CallStatic("Initialize", data.productIds, _gameObjectName, data.publicKey);
    }

    protected override void makePurchase(string productId) {
      androidNative.CallStatic("MakePurchase", productId);
    }

    protected override int getInternalQueryState() {
      return androidNative.CallStatic<int>("GetProductQueryState");
    }

    /// <summary>
    /// Success, LessThanExpected and PaymentIsDisabled carry over unchanged; NotInitialized,
    /// InProgress, Failed and unknown values all become Failed.
    /// </summary>
    protected override void setQueryState(int internalQueryState) {
      var state = (QueryState)internalQueryState;

      if (state == QueryState.LessThanExpected) {
        _queryState = ProductQueryState.LessThanExpected;
      } else if (state == QueryState.Success) {
        _queryState = ProductQueryState.Success;
      } else if (state == QueryState.PaymentIsDisabled) {
        _queryState = ProductQueryState.PaymentIsDisabled;
      } else {
        _queryState = ProductQueryState.Failed;
      }
    }

    protected override Product getProductForId(string productId) {
      string productDataJsonString = androidNative.CallStatic<string>("GetProductData", productId);
      return productFromJsonString(productDataJsonString);
    }

    /// <summary>
    /// price_amount_micros is optional and defaults to "0". priceAmount divides it by one million,
    /// so "990000" gives 0.99, while the string itself is kept as is for tracking.
    /// </summary>
    protected virtual Product productFromJsonString(string jsonData) {
      JSONNode purchasejsonValues = JSON.Deserialize(jsonData);
      var priceAmountMicros = "0";
      if (purchasejsonValues.HasKey("price_amount_micros")) {
        priceAmountMicros = purchasejsonValues["price_amount_micros"].AsString();
      }
      Product product = new Product();
      product.productId = (string)purchasejsonValues["productId"];
      product.title = (string)purchasejsonValues["title"];
      product.description = (string)purchasejsonValues["description"];
      product.priceText = (string)purchasejsonValues["price"];
      product.priceAmount = float.Parse(priceAmountMicros) / 1000000f;
      product.priceAmountMicros = priceAmountMicros;
      product.currencyCode = (string)purchasejsonValues["price_currency_code"];
      return product;
    }
  }
}
