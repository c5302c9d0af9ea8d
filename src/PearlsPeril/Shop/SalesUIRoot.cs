/*
 * Time-limited offer screen for a store bundle of currencies: it reads the offer from the sales
 * manager, shows its items, prices and discount, and buys it through the payment controller. Awake
 * hides everything behind the spinner; Start wires the buttons, picks the title theme, calls Show,
 * tracks the opening and marks the offer as seen. Close buttons and the back signal do not leave
 * directly but open a nag panel counting down to the offer's end, from which the player reopens
 * the offer or closes completely. Transaction results either mark the offer bought and open the
 * success screen, close after an initiated purchase, or restore interaction and show a failure
 * dialogue.
 */
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.UguiExtensions.SpriteLibrary;

namespace PearlsPeril.Shop
{
    public class SalesUIRoot : ABaseSceneRoot
    {
        [Alsanor.MinMVC.Inject]
        public ILocalizationService localizationService;

        [Alsanor.MinMVC.Inject]
        public IIAPModel iapModel;
        
        [Alsanor.MinMVC.Inject]
        public IIAPController paymentController;

        [Alsanor.MinMVC.Inject]
        public IConfigService configService;

        [Alsanor.MinMVC.Inject]
        public SalesManager salesManager;

        [Alsanor.MinMVC.Inject]
        public TrackingService trackingService;

        [Alsanor.MinMVC.Inject]
        public IPPTime ppTime;

        [Alsanor.MinMVC.Inject]
        public IPurchaseDialogues purchaseDialogues;

        [SerializeField]
        private SalesBundleItemView[] saleItems;

        [SerializeField]
        private SpriteLibrary images;

        [SerializeField]
        private TMP_Text discountLabel;

        [SerializeField]
        private TMP_Text originalPriceLabel;

        [SerializeField]
        private TMP_Text actualPriceLabel;

        [SerializeField]
        private TMP_Text titleLabel;

        [SerializeField]
        private Button[] closeButtons;

        [SerializeField]
        private Button purchaseButton;

        [SerializeField]
        private GameObject confirmationPanel;

        [SerializeField]
        private TMP_Text confirmationLabel;

        [SerializeField]
        private Button confirmationButtonOpenAgain;

        [SerializeField]
        private Button confirmationButtonCloseCompletely;

        [SerializeField]
        private GameObject popupPanel;

        [SerializeField]
        private GameObject loadingSpinner;

        [SerializeField]
        Image character;

        [SerializeField]
        private RectTransform googleLoginPanel;

        [SerializeField]
        private CanvasGroup salesPanelCanvasGroup;

        /// <summary>
        /// Theme entry whose id matches the product's sales theme; equals the standard entry when
        /// the product has no sales config.
        /// </summary>
        private SalesViewConfig.Entry salesViewConfig;
        /// <summary>
        /// Also the fallback for the purchase button key in GetButtonKey.
        /// </summary>
        private SalesViewConfig.Entry standardViewConfig;
        private SalesBundleItemViewModel[] saleItemViewModels;
        private ConfiguredProduct product;
        private UnityTimer nagTimer;

        /// <summary>
        /// Sprite names keyed by currency name, built from ids 1, 0 and 4 so they match the type
        /// strings of bundle entries.
        /// </summary>
        private static readonly Dictionary<string, string> ImagesDict = new Dictionary<string, string>
        {
            {CurrencyId.IdToName(1), "CURRENCY-icon-cash-new-6"},
            {CurrencyId.IdToName(0), "CURRENCY-icon-coins-new-6"},
            {CurrencyId.IdToName(4), "Sale-energy-icon"}
        };

        /// <summary>
        /// Sort rank for each currency id: 1 goes first, 4 second, 0 third, whatever order the
        /// bundle lists.
        /// </summary>
        private static readonly Dictionary<int, int> ItemOrder = new Dictionary<int, int> {{1, 0}, {4, 1}, {0, 2}};

        /// <summary>
        /// A bundle type missing from ItemOrder or ImagesDict throws.
        /// </summary>
        public static SalesBundleItemViewModel[] CreateSaleItemViewModels(ConfiguredProduct product,
            ILocalizationService localizationService, SpriteLibrary images)
        {
            // The array has one slot per bundle entry and is filled in ItemOrder rank. A bundle
            // listing coins, energy, cash (ids 0, 4, 1) has ranks 2, 1, 0 and yields cash, energy,
            // coins.
            var vms = new SalesBundleItemViewModel[product.bundle.Length];
            var i = 0;
            foreach (ConfiguredProduct.BundleEntry bundleEntry in product.bundle.OrderBy(e => ItemOrder[CurrencyId.NameToId(e.type)]))
            {
                // The entry type string serves both as the title's localization key and as the
                // ImagesDict key.
                vms[i++] = new SalesBundleItemViewModel
                {
                    title = localizationService.GetText(bundleEntry.type),
                    amount = localizationService.FormatNumber(bundleEntry.amount),
                    sprite = images[ImagesDict[bundleEntry.type]],
                };
            }

            return vms;
        }

        private UnityTimer NagTimer
        {
            get
            {
                if (nagTimer == null)
                {
                    // Created once, on the first nag panel, and reused when the panel is opened
                    // again.
                    nagTimer = new UnityTimer(confirmationPanel, 1);
                    nagTimer.OnTick.AddListener(timeSpan =>
                    {
                        // Ticks while the confirmation panel is hidden leave the label untouched.
                        if (confirmationPanel.activeInHierarchy)
                        {
                            string timeString = timeSpan.ToString(timeSpan.TotalDays > 1 ? 4 : 3, localizationService.TimeAbbreviationFormatColoun);
                            confirmationLabel.text = localizationService.GetText("popup.ios.tlo.nagpopup.body", new LocaParam("time", timeString));
                        }
                    });
                }
                return nagTimer;
            }
        }
        protected override void Awake()
        {
            // The panel stays invisible and every item slot hidden until Show sets alpha to 1 and
            // SetupView activates the filled slots.
            salesPanelCanvasGroup.alpha = 0;
            confirmationPanel.SetActive(false);
            saleItems.ForEach(v => v.gameObject.SetActive(false));
            ShowSpinnerAndDisableInteraction(true);
            base.Awake();
        }

        void Start()
        {
            closeButtons.ForEach(b => b.onClick.AddListener(ShowNagPanel));
            confirmationButtonOpenAgain.onClick.AddListener(HandleOpenAgain);
            confirmationButtonCloseCompletely.onClick.AddListener(HandleCloseCompletely);
            purchaseButton.onClick.AddListener(BuySale);
            // The offer is read once here; later steps use this field, while TrackOpening asks the
            // sales manager again.
            product = salesManager.TimeLimitedOffer;
            SetupTitleLabel(product);

            Show();
            TrackOpening();
            salesManager.MarkTLOAsSeen(product);
        }

        private void SetupTitleLabel(ConfiguredProduct configuredProduct)
        {
            var configs = configService.Get<SalesViewConfig>();
            standardViewConfig = configs.standard;
            if(configuredProduct.salesConfig != null)
            {
                salesViewConfig = configs.sales.FirstOrDefault(e => e.id == configuredProduct.salesConfig.theme);
            }
            else
            {
                salesViewConfig = standardViewConfig;
            }

            titleLabel.text = localizationService.GetText(salesViewConfig.localization.title);
        }

        private void TrackOpening()
        {
            string offerIdentifier = salesManager.TimeLimitedOffer.IdSuffix;
            Dictionary<string, object> eventParameters;
            eventParameters = new Dictionary<string, object> {
                { TrackingParameters.ST1, offerIdentifier }
            };

            trackingService.Track("ui_usage__bundle_open", eventParameters);
        }
        /// <summary>
        /// Called again by HandleOpenAgain; the transaction listener is removed before it is added
        /// so it stays bound once.
        /// </summary>
        private void Show()
        {
            // The character sprite is replaced only when the island UI loader has sale assets.
            var islandUiRoot = sceneManager.Get<IslandUIRoot>();
            if (islandUiRoot.islandUiLoader.saleAssets != null)
            {
                character.SetSprite(islandUiRoot.islandUiLoader.saleAssets.character);
            }

            gameObject.SetActive(true);
            popupPanel.SetActive(true);
            confirmationPanel.SetActive(false);
            loadingSpinner.SetActive(false);
            // Removing before adding keeps a single subscription across the repeated Show calls
            // from HandleOpenAgain.
            paymentController.OnTransaction.RemoveListener(HandleTransactionResult);
            paymentController.OnTransaction.AddListener(HandleTransactionResult);

            // With payments disabled, SetupView is skipped, so items and prices stay hidden; the
            // login panel appears, close buttons work and purchase stays disabled.
            if (iapModel.PaymentsDisabled)
            {
                googleLoginPanel.gameObject.SetActive(true);
                closeButtons.ForEach(b => b.enabled = true);
                purchaseButton.enabled = false;
            }
            else
            {
                SetupView();
            }

            // Back opens the nag panel here; ShowNagPanel rebinds it to HandleCloseCompletely, so
            // back from the nag panel closes the screen.
            onBackButtonSignal.RemoveAllListeners();
            onBackButtonSignal.AddListener(ShowNagPanel);
            salesPanelCanvasGroup.alpha = 1;
        }

        private void SetupView()
        {
            ShowSpinnerAndDisableInteraction(false);
            
            saleItemViewModels = CreateSaleItemViewModels(product, localizationService, images);
            // Indexes saleItems by view model, so the view needs at least as many item slots as
            // bundle entries; unused slots stay hidden from Awake.
            for (var i = 0; i < saleItemViewModels.Length; i++)
            {
                saleItems[i].Setup(saleItemViewModels[i]);
                saleItems[i].gameObject.SetActive(true);
            }

            // The store's currency code is preferred; the language's currency symbol is the
            // fallback, and it selects both the display culture and the reference price entry.
            var currencyCode = product.storeProduct.currencyCode ?? localizationService.Language.GetCurrencySymbol();
            var cultureInfo = currencyCode.GetCultureInfoFromCurrencyCode();
            // A missing entry for the code becomes "0", which hides the original price and keeps
            // the configured discount; the value is parsed with the invariant culture.
            var referencePrice = float.Parse(product.reference_price.GetValueOrDefault(currencyCode, "0"), System.Globalization.CultureInfo.InvariantCulture);
            int discount = product.discount;
            if (referencePrice > 0f)
            {
                var total = localizationService.GetText("popup.special_offer.total");
                originalPriceLabel.text = string.Format(cultureInfo, "{0}: {1:C}", total, referencePrice);
                
                // Discount recomputed from store price against reference: price 4.99 and reference
                // 9.99 give 100 − 49.95 = 50.05, floored to 50, shown as "- 50%".
                discount = Mathf.FloorToInt(100f - (product.storeProduct.priceAmount * 100 / referencePrice));
            }
            else
            {
                originalPriceLabel.gameObject.SetActive(false);
            }
            discountLabel.text = string.Format("- {0}%", discount);
            actualPriceLabel.text = localizationService.GetText(GetButtonKey(), new LocaParam("amount", product.storeProduct.priceText));
        }

        private void BuySale()
        {
            ShowSpinnerAndDisableInteraction(true);
            // Spinner and disabled buttons remain until HandleTransactionResult receives a result.
            paymentController.PurchaseProduct(product.id, TrackingSource.FROM_SALE); 
        }

        void ShowNagPanel()
        {
            onBackButtonSignal.RemoveAllListeners();
            onBackButtonSignal.AddListener(HandleCloseCompletely);
            popupPanel.SetActive(false);
            confirmationPanel.SetActive(true);
            var endTime = salesManager.GetEndDateForTLO(product);
            // Counts down to one second before the end: an end at 12:00:00 with now at 11:00:00
            // gives 59:59.
            var timeSpan = endTime.AddSeconds(-1).Subtract(ppTime.UtcNow);
            NagTimer.Start(timeSpan);
            // Fills the label immediately instead of waiting for the first tick.
            NagTimer.ForceUpdate();
        }

        void HandleOpenAgain()
        {
            Show();
        }

        void HandleCloseCompletely()
        {
            CloseView();
        }

        protected override void OnDestroy()
        {
            // Needed because Show subscribes directly on the payment controller, outside this
            // object's lifecycle.
            paymentController.OnTransaction.RemoveListener(HandleTransactionResult);
            base.OnDestroy();
        }

        string GetButtonKey()
        {
            // The theme's button key, or the standard entry's when the theme has none.
            return salesViewConfig.localization.button ?? standardViewConfig.localization.button;
        }

        void HandleTransactionResult(TransactionResult result)
        {
            switch (result.state){
                case TransactionResult.State.Success:
                    // Marked bought before the success screen loads; this screen closes only once
                    // that screen has initialized and received the item view models.
                    salesManager.MarkTLOBought(product);
                    sceneManager
                        .LoadSceneAndAwaitInitialization<TLOPurchaseSuccessUIRoot>(true, true)
                        .OnComplete += root =>
                        {
                            root.ReturnValue.Show(saleItemViewModels);
                            HandleCloseCompletely();
                        };
                    break;
                case TransactionResult.State.Initiated:
                    // Closes right away after starting the dialogue, without waiting for it to
                    // finish.
                    wooroutineRunner.StartCoroutine(purchaseDialogues.ShowPurchaseInitiatedDialogue());
                    HandleCloseCompletely();
                    break;
                default:
                    // Any other state restores interaction; only Failed and FailedVerification
                    // also show a dialogue.
                    ShowSpinnerAndDisableInteraction(false);
                    switch (result.state){
                        case TransactionResult.State.Failed:
                        case TransactionResult.State.FailedVerification:
                            wooroutineRunner.StartCoroutine(purchaseDialogues.ShowPurchaseFailureDialogue());
                            break;
                    }

                    break;
            }

            // Every result is handed back to the model, whatever its state.
            iapModel.RemoveResolvedTransaction(result);
        }

        private void ShowSpinnerAndDisableInteraction(bool state)
        {
            // true shows the spinner and disables the close and purchase buttons; false reverses
            // both.
            loadingSpinner.SetActive(state);
            closeButtons.ForEach(b => b.enabled = !state);
            purchaseButton.enabled = !state;
        }
    }
}
