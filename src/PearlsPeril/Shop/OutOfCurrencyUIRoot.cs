/*
 * Shows a popup when the player lacks a currency, offering store products that cover the shortfall
 * and optionally previewing the iso item the player was trying to get. Show stores the missing
 * currency id, amount, tracking source and item config, then, unless payments are disabled,
 * subscribes to product clicks and transaction results and fills the shop view with offer view
 * models. A click starts a purchase and blocks input until the payment controller reports a
 * result. Success and initiated results close the popup after their dialogue, while failures leave
 * it open. Deactivate tracks the close, hides the object, clears the per-show state and disposes
 * every subscription added by Show and OnEnable.
 */
using Shared.Scripts;
using Shared.Scripts.DataStructures;
using Shared.Scripts.UI;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using PearlsPeril.Shop.Views;
using PearlsPeril.Tracking;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.UnityFramework;
using Alsanor.UguiExtensions.SpriteLibrary;

namespace PearlsPeril.Shop
{
    public class OutOfCurrencyUIRoot : ABaseSceneRoot
    {
        [Alsanor.MinMVC.Inject]
        public ShopItemViewModelFactory shopItemViewModelFactory;

        [Alsanor.MinMVC.Inject]
        public IIAPController paymentController;

        [Alsanor.MinMVC.Inject]
        public IIAPModel iapModel;

        [Alsanor.MinMVC.Inject]
        public IIsoLoaderService isoLoaderService;

        [Alsanor.MinMVC.Inject]
        public ILocalizationService localizationService;
    
        [Alsanor.MinMVC.Inject]
        public TrackingService trackingService;

        [Alsanor.MinMVC.Inject]
        public IPurchaseDialogues purchaseDialogues;

        [SerializeField]
        private SpriteLibrary images;

        [SerializeField]
        private CurrencyShopContentView shopContentView;

        [SerializeField]
        private GameObject isoItemPreviewPanel;

        [SerializeField] 
        private Image isoItemPreview;

        [SerializeField] 
        private Image isoItemPreviewFirstFrame;

        [SerializeField]
        private TMPro.TextMeshProUGUI titleLabel;

        [SerializeField]
        private TMPro.TextMeshProUGUI missingAmountLabel;
    
        [SerializeField]
        private BlockingPanel blockingPanel;

        [SerializeField]
        private Button[] closeButtons;

        /// <summary>
        /// UpdateLabels only handles ids 1 and 0, so any other id leaves both labels with whatever
        /// text they already had.
        /// </summary>
        private int missingCurrencyId;
        private int missingAmount;
        private IsoItemConfig isoItemConfig;
        private TrackingSource paymentDetailsTrackingSource;
        /// <summary>
        /// Kept so HandleTransactionResult can find the bought product's image for the success
        /// dialogue.
        /// </summary>
        private CurrencyShopItemViewModel[] shownProductViewModels;

        /// <summary>
        /// Holds both the OnEnable listeners (back button, close buttons) and the Show listeners,
        /// so one Dispose in Deactivate drops all of them together.
        /// </summary>
        private readonly DisposableList subscribers = new DisposableList();

        public void Show(int currencyId, int amount, TrackingSource trackingSource, IsoItemConfig isoConfig = null)
        {
            // Activating first runs OnEnable if the object was inactive, so the back and close
            // listeners are registered before Show adds its own.
            gameObject.SetActive(true);
            paymentDetailsTrackingSource = trackingSource;
            missingCurrencyId = currencyId;
            missingAmount = amount;
            isoItemConfig = isoConfig;
            // With payments disabled, no offers are built and no purchase listeners are added, so
            // only the labels and the optional preview appear.
            if (!iapModel.PaymentsDisabled)
            {
                subscribers.Add(shopContentView.productClickedSignal.AddDisposableListener(BuyProduct));
                subscribers.Add(paymentController.OnTransaction.AddDisposableListener(HandleTransactionResult));
                ShowOutOfCurrencyOffers(iapModel.StoreProducts);
            }

            if (isoItemConfig != null)
            {
                ShowIsoItemPreview(isoItemConfig);
            }
            else
            {
                isoItemPreviewPanel.SetActive(false);
                isoItemPreview.gameObject.SetActive(false);
                isoItemPreviewFirstFrame.gameObject.SetActive(false);
            }
            UpdateLabels();
            TrackUiUsage("ui_usage__open_ooc_popup");
        }

        private void TrackUiUsage(string uiUsageCallKey)
        {
            var parameters = new Dictionary<string, object>();
            // The item id is only sent when an iso item triggered the popup, so open and close
            // events without one carry an empty parameter set.
            if (isoItemConfig != null)
            {
                parameters[TrackingParameters.ITEM_ID] = isoItemConfig.id;
            }
            trackingService.Track(uiUsageCallKey, parameters);
        }

        private void UpdateLabels()
        {
            // Id 1 selects the cash texts and id 0 the coins texts, each with the missing amount
            // as the "amount" parameter.
            if (missingCurrencyId == 1)
            {
                titleLabel.text = localizationService.GetText("popup.outofcash.title");
                missingAmountLabel.text = localizationService.GetText("popup.outofcash", new LocaParam("amount", missingAmount));
            }
            else if (missingCurrencyId == 0)
            {
                titleLabel.text = localizationService.GetText("popup.outofcoins.title");
                missingAmountLabel.text = localizationService.GetText("popup.outofcoins", new LocaParam("amount", missingAmount));
            }
        }
    
        protected override void OnEnable()
        {
            base.OnEnable();
            // These subscriptions share the list with those added in Show, so a close via back or
            // any close button also removes the purchase listeners.
            subscribers.Add(onBackButtonSignal.AddDisposableListener(Deactivate));
            foreach (var closeButton in closeButtons)
            {
                subscribers.Add(closeButton.onClick.AddDisposableListener(Deactivate));
            }
        }

        void Deactivate()
        {
            // Tracking runs before isoItemConfig is cleared, so the close event can still carry
            // the item id.
            TrackUiUsage("ui_usage__close_ooc_popup");
            gameObject.SetActive(false);
            paymentDetailsTrackingSource = null;
            isoItemConfig = null;
            shownProductViewModels = null;
            subscribers.Dispose();
        }

        private void ShowOutOfCurrencyOffers(ConfiguredProduct[] products)
        {
            // The factory receives the store products together with the missing currency and
            // amount; the result is also kept for the lookup after a successful transaction.
            shownProductViewModels = shopItemViewModelFactory.CreateOutOfCurrencyOfferViewModels(products, missingCurrencyId, missingAmount, images);
            shopContentView.Show(shownProductViewModels);
        }

        void BuyProduct(string productId)
        {
            paymentController.PurchaseProduct(productId, paymentDetailsTrackingSource);
            // Input stays blocked until HandleTransactionResult unblocks it for any result state.
            blockingPanel.BlockInteraction(true);
        }

        private void HandleTransactionResult(TransactionResult result)
        {
            blockingPanel.UnblockInteraction();
            switch (result.state)
            {
                case TransactionResult.State.Success:
                    // First throws if no shown view model has the transaction's product id.
                    var productVM = shownProductViewModels.First(p => p.config.id == result.productId);
                    // Deactivate is passed as the completion callback, so the popup closes only
                    // after the success dialogue finishes.
                    wooroutineRunner.StartCoroutine(purchaseDialogues.ShowPurchaseSuccessDialogue(result.productId, productVM.productImage),
                        Deactivate);
                    break;
                case TransactionResult.State.Failed:
                case TransactionResult.State.FailedVerification:
                    // No completion callback here, so the popup stays open and the player can pick
                    // another offer.
                    wooroutineRunner.StartCoroutine(purchaseDialogues.ShowPurchaseFailureDialogue());
                    break;
                case TransactionResult.State.Initiated:
                    wooroutineRunner.StartCoroutine(purchaseDialogues.ShowPurchaseInitiatedDialogue(), Deactivate);
                    break;
            }
            // Every handled result is handed back to the model, whatever its state.
            iapModel.RemoveResolvedTransaction(result);
        }

        void ShowIsoItemPreview(IsoItemConfig isoItemConfig)
        {
            isoItemPreviewPanel.SetActive(true);
            // Frame 0 of the item is shown; the first-frame image is passed along with the sprite
            // pair.
            var isoItemSpritePair = isoLoaderService.GetSpritePair(isoItemConfig.id, 0);
            isoItemPreview.SetSpritePair(isoItemSpritePair, isoItemPreviewFirstFrame);
        }
    }
}
