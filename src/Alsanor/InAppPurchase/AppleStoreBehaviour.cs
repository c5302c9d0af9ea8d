/*
 * Relays string messages from the native iOS plugin to an AppleStore: each public one-string
 * method forwards its argument unchanged, and native log lines are passed on at LogType.Log.
 */
using UnityEngine;

namespace Alsanor.InAppPurchase
{
  public class AppleStoreBehaviour : MonoBehaviour
  {
    /// <summary>
    /// Must be assigned before the first message arrives, because every method dereferences it
    /// without a check.
    /// </summary>
    public AppleStore store;

    private void Awake()
    {
      // Kept across scene loads so that native callbacks still reach it.
      DontDestroyOnLoad(transform.gameObject);
    }

    public void ProductsLoaded(string productsIds)
    {
      store.ProductsLoaded(productsIds);
    }

    public void TransactionSucceeded(string transactionId)
    {
      store.TransactionSucceeded(transactionId);
    }

    public void TransactionDeferred(string productId)
    {
      store.TransactionDeferred(productId);
    }

    public void TransactionCancelled(string productId)
    {
      store.TransactionCancelled(productId);
    }

    public void TransactionFailed(string productIdAndErrorCode)
    {
      store.TransactionFailed(productIdAndErrorCode);
    }

    public void LogNativeMessage(string message)
    {
      store.LogNativeMessage(LogType.Log, message);
    }
  }

}
