/*
 * Shared base for platform stores. It keeps the loaded product list, the product query state and
 * the set of validated product ids, and it forwards native store callbacks to handlers the caller
 * sets. The caller assigns every event handler and then calls Setup, which hands the init data to
 * the subclass's initialize. The native side later reports back through ProductsLoaded, which asks
 * the subclass for its raw state, maps it, and builds products one id at a time via
 * getProductForId. Purchase works only after a successful load and only for a loaded product id.
 * Validated product ids are cached in memory and mirrored to PlayerPrefs as one '|'-joined string,
 * so a product validated once is finished without asking the handler again until its success is
 * reported.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Promises;

namespace Alsanor.InAppPurchase
{

  public abstract class AbstractStore : IStore
  {
    /// <summary>
    /// PlayerPrefs key under which the validated product ids are stored, joined with IDS_DELIMITER.
    /// </summary>
    public const string VALIDATED_TRANSACTIONS_PREF_KEY = "ValidatedTransactions";
    /// <summary>
    /// Separates both the product id list received in ProductsLoaded and the persisted validated
    /// ids, so no product id may contain '|'.
    /// </summary>
    private const char IDS_DELIMITER = '|';

    // -------------------------------------------------
    // public, protected, internal fields
    // -------------------------------------------------
    protected Product[] _products;
    /// <summary>
    /// Name of the GameObject the native side reports to; subclasses pass it on in initialize.
    /// </summary>
    protected string _gameObjectName;
    /// <summary>
    /// Stays None until a subclass changes it in its constructor or initialize, or until
    /// ProductsLoaded maps the native state; Purchase accepts only Success and LessThanExpected.
    /// </summary>
    protected ProductQueryState _queryState = ProductQueryState.None;
    /// <summary>
    /// Null means the list has not yet been read from PlayerPrefs; the validatedTransactions
    /// property fills it on first use.
    /// </summary>
    protected List<string> _validatedTransactions = null;
    protected ProductsLoadedEventHandler _productsLoadedEvent;
    protected ShouldFinishTransactionEventEventHandler _shouldFinishTransactionEvent;
    protected LogNativeMessageEventHandler _LogNativeMessageEvent;
    protected TransactionSucceededEventHandler _transactionSucceededEvent;
    protected TransactionDeferredEventHandler _transactionDeferredEvent;
    protected TransactionCancelledEventHandler _transactionCancelledEvent;
    protected TransactionFailedEventHandler _transactionFailedEvent;

    public AbstractStore(string gameObjectName)
    {
      _gameObjectName = gameObjectName;
    }

    // -------------------------------------------------
    // getter, setter
    // -------------------------------------------------
    public Product[] products
    {
      get
      {
        return _products;
      }
    }

    public ProductQueryState queryState
    {
      get
      {
        return _queryState;
      }
    }

    protected List<string> validatedTransactions
    {
      get
      {
        // Reads the stored string only once and then works on the in-memory list. With nothing
        // stored, GetString returns an empty string and the split gives a list holding one empty
        // entry. Example: "gems|coins" gives ["gems","coins"].
        if (_validatedTransactions == null)
        {
          var ids = PlayerPrefs.GetString(VALIDATED_TRANSACTIONS_PREF_KEY).Split(IDS_DELIMITER);
          _validatedTransactions = new List<string>(ids);
        }

        return _validatedTransactions;
      }
    }

    // -------------------------------------------------
    // overrideable methods
    // -------------------------------------------------
    protected abstract void initialize(StoreInitData data);
    protected abstract int getInternalQueryState();
    protected abstract void setQueryState(int internalQueryState);
    protected abstract Product getProductForId(string productId);
    protected abstract void makePurchase(string productId);

    /// <summary>
    /// Called when the native product query ends. The subclass state is read and mapped first, so
    /// the switch below sees the current value. Ids become products only on Success or
    /// LessThanExpected; any other state clears the list. The loaded handler is invoked without a
    /// null check, which relies on Setup having required it.
    /// </summary>
    public void ProductsLoaded(string productsIds)
    {
      setQueryState(getInternalQueryState());

      switch (_queryState)
      {
        case ProductQueryState.Success:
        case ProductQueryState.LessThanExpected:
          setProducts(productsIds);
          break;
        default:
          _products = null;
          break;
      }

      _productsLoadedEvent(_products, _queryState);
    }

    private void setProducts(string productsIdsString)
    {
      var productsIds = getProductsIds(productsIdsString);
      createProducts(productsIds);
    }

    /// <summary>
    /// Null or empty input gives an empty array, so createProducts builds a zero-length list rather
    /// than one product for an empty id; "a|b" gives ["a","b"].
    /// </summary>
    private string[] getProductsIds(string productsIdsString)
    {
      string[] productsIds = new string[]{};

      if (productsIdsString != null && productsIdsString.Length > 0)
      {
        productsIds = productsIdsString.Split(IDS_DELIMITER);
      }

      return productsIds;
    }

    /// <summary>
    /// Replaces the product array as a whole, keeps the order of the ids, and fills each entry from
    /// the subclass lookup.
    /// </summary>
    private void createProducts(string[] productsIds)
    {
      _products = new Product[productsIds.Length];

      for (int i = 0; i < productsIds.Length; i++)
      {
        _products[i] = getProductForId(productsIds[i]);
      }
    }

    // -------------------------------------------------
    // event handling
    // -------------------------------------------------
    public ProductsLoadedEventHandler ProductsLoadedEvent
    {
      set { _productsLoadedEvent = value; }
    }

    public ShouldFinishTransactionEventEventHandler ShouldFinishTransactionEvent
    {
      set { _shouldFinishTransactionEvent = value; }
    }

    /// <summary>
    /// Resolves to true at once for a product id already in the validated list. Otherwise it defers
    /// to the caller's handler, and when that answers true it records the product id and persists
    /// the list. Entries are keyed by product id, not transaction id.
    /// </summary>
    protected virtual Promise<bool> OnShouldFinishTransaction(Transaction transaction)
    {
      if (validatedTransactions.Contains(transaction.productId))
      {
        return Promise.WithAction<bool>(() =>
        {
          return true;
        });
      }
      else
      {
        return _shouldFinishTransactionEvent(transaction).
        QueueOnMainThread((result) =>
        {
          if (result)
          {
            validatedTransactions.Add(transaction.productId);
            persistValidatedTransactions();
          }
        });
      }
    }

    public LogNativeMessageEventHandler LogNativeMessageEvent
    {
      set { _LogNativeMessageEvent = value; }
    }

    /// <summary>
    /// The only handler that may stay unset, because Setup does not require it; the call is skipped
    /// when it is null.
    /// </summary>
    public void LogNativeMessage(LogType level, string message)
    {
      if (_LogNativeMessageEvent != null)
      {
        _LogNativeMessageEvent(level, message);
      }
    }

    public TransactionSucceededEventHandler TransactionSucceededEvent
    {
      set { _transactionSucceededEvent = value; }
    }

    /// <summary>
    /// Removes the product id from the validated list and persists the list before notifying the
    /// caller, so the next purchase of the same product goes through validation again.
    /// </summary>
    protected virtual void OnTransactionSucceeded(string productId)
    {
      validatedTransactions.Remove(productId);
      persistValidatedTransactions();
      _transactionSucceededEvent(productId);
    }

    public TransactionDeferredEventHandler TransactionDeferredEvent
    {
      set { _transactionDeferredEvent = value; }
    }

    protected virtual void OnTransactionDeferred(string productId)
    {
      _transactionDeferredEvent(productId);
    }

    public TransactionCancelledEventHandler TransactionCancelledEvent
    {
      set { _transactionCancelledEvent = value; }
    }

    protected virtual void OnTransactionCancelled(string productId, string message)
    {
      _transactionCancelledEvent(productId, message);
    }

    public TransactionFailedEventHandler TransactionFailedEvent
    {
      set { _transactionFailedEvent = value; }
    }

    protected virtual void OnTransactionFailed(string productId, TransactionErrorCode errorCode, string message)
    {
      _transactionFailedEvent(productId, errorCode, message);
    }

    // -------------------------------------------------
    // public methods
    // -------------------------------------------------
    public void Setup(StoreInitData data)
    {
      // Every handler except the log handler must be assigned first, because the loaded and
      // transaction callbacks are invoked without null checks.
      if (_productsLoadedEvent == null || _shouldFinishTransactionEvent == null ||
          _transactionSucceededEvent == null || _transactionFailedEvent == null ||
          _transactionDeferredEvent == null || _transactionCancelledEvent == null)
      {
        throw new InvalidOperationException("You have to set all event handlers before you can call Setup Method.");
      }

      initialize(data);
    }

    public void Purchase(string productId)
    {
      // Refuses the purchase unless a load ended in Success or LessThanExpected and the id is
      // among the loaded products; otherwise it throws InvalidOperationException naming the state
      // and the id.
      bool canPurchase = (_queryState == ProductQueryState.Success ||
                         _queryState == ProductQueryState.LessThanExpected) &&
                         containsProductId(productId);

      if(canPurchase)
      {
        makePurchase(productId);
      } else {
        throw new InvalidOperationException("You didn't wait for products to load, or didn't use a product id received from the store. QueryState: "
          + _queryState + " productId: " + productId);
      }
    }

    /// <summary>
    /// Linear scan over the loaded products; returns false when no products are loaded.
    /// </summary>
    private bool containsProductId(string productId)
    {
      if (_products != null)
      {
        foreach (Product product in _products)
        {
          if (product.productId == productId)
          {
            return true;
          }
        }
      }

      return false;
    }

    /// <summary>
    /// Writes the whole list back, so ["gems","coins"] is stored as "gems|coins"; every change to
    /// the list is followed by this call, which keeps PlayerPrefs in step with memory.
    /// </summary>
    private void persistValidatedTransactions()
    {
      string transactionsString = string.Join(IDS_DELIMITER.ToString(), validatedTransactions.ToArray());
      PlayerPrefs.SetString(VALIDATED_TRANSACTIONS_PREF_KEY, transactionsString);
    }
  }

}
