/*
 * Declares purchase dialogs as coroutines: success with a product id and image, failure,
 * initiated, and daily-deal success with its data.
 */
using System.Collections;
using PearlsPeril.DailyDeals;
using UnityEngine;

namespace PearlsPeril.Shared
{
    public interface IPurchaseDialogues
    {
        IEnumerator ShowPurchaseSuccessDialogue(string productId, Sprite productImage);
        IEnumerator ShowPurchaseFailureDialogue();
        IEnumerator ShowPurchaseInitiatedDialogue();
        IEnumerator ShowDailyDealPurchaseSuccessDialogue(DailyDealData dailyDealData);
    }
}
