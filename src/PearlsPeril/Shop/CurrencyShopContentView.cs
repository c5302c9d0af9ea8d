/*
 * Currency shop tab that lists visible store products for one category and starts an in-app
 * purchase when one is clicked. Show records the tracking source, builds the item models on first
 * display, subscribes BuyProduct to clicks and renders through the base list. Hide removes the
 * listeners and drops the models, so the next Show builds them again. ReceivedTransactionResult
 * takes the purchase outcome and shows the matching dialogue.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.UguiExtensions.SpriteLibrary;

namespace PearlsPeril.Shop
{
    public class CurrencyShopContentView : AShopContentView<CurrencyShopItemView, CurrencyShopItemViewModel>, ICurrencyShopContentView
    {
        [Inject]
        public PearlsPeril.Shop.Views.ShopItemViewModelFactory shopItemViewModelFactory;

        [Inject]
        public IIAPController iapController;

        [Inject]
        public IIAPModel iapModel;

        [Inject]
        public IPurchaseDialogues purchaseDialogues;

        [SerializeField]
        SpriteLibrary images;

        [SerializeField]
        BlockingPanel blockingPanel;

        /// <summary>
        /// This holds a deferred LINQ query, so the factory runs again each time the sequence is
        /// enumerated, both in Show and in ShowPurchaseSuccess.
        /// </summary>
        IEnumerable<CurrencyShopItemViewModel> displayedProducts;

        TrackingSource trackingSource;

        public void Show (string category, TrackingSource trackingSource)
        {
            this.trackingSource = trackingSource;
            gameObject.SetActive (true);
            // The models are kept until Hide, so a different category passed to a later Show
            // before Hide has no effect.
            displayedProducts = displayedProducts ?? InitProducts (category);
            productClickedSignal.AddListener (BuyProduct);
            Show (displayedProducts);
        }

        private void BuyProduct (string productId)
        {
            // Input is blocked before the store call so further taps do not reach the list while
            // the purchase runs.
            blockingPanel.BlockInteraction (true);
            iapController.PurchaseProduct (productId, trackingSource);
        }

        private IEnumerable<CurrencyShopItemViewModel> InitProducts (string category)
        {
            // Only products whose currency_shop equals the category and whose visible flag is set
            // are shown.
            IEnumerable<ConfiguredProduct> configured = iapModel.StoreProducts.Where (e => e.currency_shop == category && e.visible);
            return configured.Select (c => shopItemViewModelFactory.CreateCurrencyShopItemViewModel (c, images));
        }

        public void Hide ()
        {
            productClickedSignal.RemoveAllListeners ();
            displayedProducts = null;
            gameObject.SetActive (false);
        }

        public void Cleanup ()
        {
        }


        public IEnumerator ReceivedTransactionResult (TransactionResult result, CurrencyShopUIRoot currencyShopUiRoot)
        {
            // Any state not listed here ends without a dialogue.
            switch (result.state) {
            case TransactionResult.State.Success:
                yield return ShowPurchaseSuccess (result.productId, currencyShopUiRoot);
                break;
            case TransactionResult.State.Failed:
            case TransactionResult.State.FailedVerification:
                yield return purchaseDialogues.ShowPurchaseFailureDialogue ();
                break;
            // An initiated purchase shows its dialogue and then closes the shop root.
            case TransactionResult.State.Initiated:
                yield return purchaseDialogues.ShowPurchaseInitiatedDialogue ();
                currencyShopUiRoot.Deactivate ();
                break;
            }
        }

        private IEnumerator ShowPurchaseSuccess (string productId, CurrencyShopUIRoot currencyShopUiRoot)
        {
            // Show must have run without a later Hide, because displayedProducts is null after
            // Hide. If no product matches the id, a null image is passed on.
            var productToDisplay = displayedProducts.FirstOrDefault (x => x.config.id == productId);
            return purchaseDialogues.ShowPurchaseSuccessDialogue (productId, productToDisplay?.productImage);
        }
    }
}
