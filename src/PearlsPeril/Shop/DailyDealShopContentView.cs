/*
 * Daily deal tab in the currency shop: it shows one of three panels (available, closed, sold out)
 * according to the deal's status, lets the player buy the deal and reacts to the outcome. Show
 * subscribes to the controller's tick and update signals and requests an update; each update
 * re-renders the panels, and each tick refreshes the countdown. Hide removes both listeners and
 * records tracking, and Cleanup releases the daily deal sprite library. A purchase blocks input
 * and runs the controller's purchase coroutine; the outcome is later passed to
 * ReceivedTransactionResult.
 */
using System.Collections;
using PearlsPeril.DailyDeals;
using PearlsPeril.DailyDeals.UI.Markers;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.UguiExtensions.SpriteLibrary;
using PearlsPeril.Logging;

namespace PearlsPeril.Shop
{
    public class DailyDealShopContentView : ContextBehaviour, ICurrencyShopContentView
    {
        /// <summary>
        /// Filled with OfferId when the deal is rendered; an OfferId of 3 gives
        /// "deals.title.offer_3".
        /// </summary>
        private const string OFFER_TITLE_KEY = "deals.title.offer_{0}";

        [SerializeField]
        BlockingPanel blockingPanel;

        [SerializeField]
        DailyDealTabMarker tabMarker;

        [SerializeField]
        GameObject availablePanel;

        [SerializeField]
        GameObject closedPanel;

        [SerializeField]
        GameObject soldOutPanel;

        [Header("Available")]
        [SerializeField]
        Button purchaseButton;

        [SerializeField]
        DailyDealItemView leftItemView;

        [SerializeField]
        DailyDealItemView rightItemView;

        [SerializeField]
        TextMeshProUGUI priceLabel;

        [SerializeField]
        TextMeshProUGUI valueMultiplierLabel;

        [SerializeField]
        TextMeshProUGUI titleLabel;

        [Header("NotAvailable")]
        [SerializeField]
        TextMeshProUGUI timerLabel;

        Coroutine countdown;
        TrackingSource trackingSource;

        [Inject]
        public ISpriteLibraryService spriteLibraryService;

        [Inject]
        public IDailyDealController dailyDealController;

        [Inject]
        public IDailyDealModel dailyDealModel;

        [Inject]
        public IPurchaseDialogues purchaseDialogues;

        [Inject]
        public IDailyDealTracking trackingService;

        [Inject]
        public ILocalizationService localizationService;

        [Inject]
        public ShowDailyDealPurchaseAnimation showDailyDealPurchaseAnimation;

        [Inject]
        public ILog log;

        protected void Awake()
        {
            Context.Inject(this);
        }

        /// <summary>
        /// The purchase listener is added once in Start rather than in Show, so reopening the tab
        /// does not add it again.
        /// </summary>
        void Start()
        {
            purchaseButton.onClick.AddListener(OnPurchase);
        }

        private void OnTick ()
        {
            // Hours come from TotalHours, so spans over a day keep counting hours: 1 day, 2 h, 5
            // min and 9 s shows "26:05:09".
            var timeLeft = dailyDealModel.TimeLeft;
            timerLabel.text = string.Format ("{0:D2}:{1:D2}:{2:D2}",
                (int)timeLeft.TotalHours,
                timeLeft.Minutes,
                timeLeft.Seconds);
        }

        public void Show(string category, TrackingSource source)
        {
            trackingSource = source;
            gameObject.SetActive (true);
            tabMarker.Disable();
            dailyDealController.OnTick.AddListener(OnTick);
            dailyDealController.OnUpdate.AddListener(OnDailyDealUpdate);
            // Rendering happens when OnUpdate fires in response, not here.
            dailyDealController.UpdateDailyDeal();

            trackingService.TrackDailyDealUIUsage("ui_usage__open_dd", dailyDealModel.DailyDeal);
        }

        public void Hide()
        {
            dailyDealController.OnTick.RemoveListener(OnTick);
            dailyDealController.OnUpdate.RemoveListener(OnDailyDealUpdate);

            trackingService.TrackDailyDealUIUsage("ui_usage__close_dd", dailyDealModel.DailyDeal);

            gameObject.SetActive(false);
        }

        public void Cleanup()
        {
            if (spriteLibraryService != null)
                spriteLibraryService.Dispose(SpriteLibraryId.DailyDeals);
        }

        public IEnumerator ReceivedTransactionResult(TransactionResult result, CurrencyShopUIRoot currencyShopUiRoot)
        {
            // For states without a case, routine stays null and no dialogue is shown.
            IEnumerator routine = null;

            switch (result.state)
            {
                case TransactionResult.State.Success:
                    routine = PurchaseSuccess(currencyShopUiRoot);
                    break;
                case TransactionResult.State.Failed:
                case TransactionResult.State.FailedVerification:
                    routine = purchaseDialogues.ShowPurchaseFailureDialogue();
                    break;
                case TransactionResult.State.Initiated:
                    routine = purchaseDialogues.ShowPurchaseInitiatedDialogue();
                    break;
            }

            yield return routine;

            // On success, PurchaseSuccess requests the update itself at its end, so only the other
            // outcomes request it here.
            if(result.state != TransactionResult.State.Success)
                dailyDealController.UpdateDailyDeal();
        }

        private void OnDailyDealUpdate()
        {
            // While the model is outdated, input stays blocked and another update is requested; a
            // later update with current data unblocks it. The current status is rendered in either
            // case.
            if (dailyDealModel.IsOutdated)
            {
                blockingPanel.BlockInteraction(true);
                dailyDealController.UpdateDailyDeal();
            }
            else
            {
                blockingPanel.UnblockInteraction();
            }

            switch (dailyDealModel.DailyDeal.Status)
            {
                case DailyDealStatus.NotAvailable:
                    RenderClosedState();
                    break;
                case DailyDealStatus.Available:
                    RenderAvailableDealState();
                    break;
                case DailyDealStatus.SoldOut:
                    RenderSoldOutState();
                    break;
                default:
                    log.Warn("Can't handle DailyDealStatus " + dailyDealModel.DailyDeal.Status);
                    break;
            }
        }

        private void RenderAvailableDealState()
        {
            ChangePanel(availablePanel);

            var data = dailyDealModel.DailyDeal;
            string offerTitleKey = string.Format(OFFER_TITLE_KEY, data.OfferId);
            titleLabel.text = localizationService.GetText(offerTitleKey);

            priceLabel.text = data.Price;

            var valueMultiplierLocaParam = new LocaParam("deal_value", data.Value);
            valueMultiplierLabel.text = localizationService.GetText("deals.value.tag", valueMultiplierLocaParam );

            leftItemView.ShowItem(data.Product);
            // The right slot shows the mystery item if there is one and the bonus otherwise, with
            // the info button only for the mystery item.
            rightItemView.ShowItem(data.Mystery ?? data.Bonus, data.Mystery != null);
        }

        private void RenderSoldOutState()
        {
            // Fills the countdown at once instead of waiting for the next tick.
            OnTick();
            ChangePanel(soldOutPanel);
        }

        private void RenderClosedState()
        {
            ChangePanel(closedPanel);
        }

        /// <summary>
        /// Only the panel passed in is activated; any other object hides all three.
        /// </summary>
        private void ChangePanel(Object panel)
        {
            availablePanel.SetActive(panel == availablePanel);
            closedPanel.SetActive(panel == closedPanel);
            soldOutPanel.SetActive(panel == soldOutPanel);
        }

        private IEnumerator PurchaseSuccess(CurrencyShopUIRoot currencyShopUiRoot)
        {
            // The deal is captured before the purchase time is set and the animation runs, so both
            // the animation and the bonus check use the deal that was bought.
            var previousDeal = dailyDealModel.DailyDeal;

            dailyDealController.SetTimeOfPurchase();
            yield return showDailyDealPurchaseAnimation.Execute(previousDeal);

            // An island item bonus closes the shop and opens the inventory on its rewardables tab.
            if (previousDeal.Bonus != null && previousDeal.Bonus.ItemType == "iso_item")
            {
                currencyShopUiRoot.Deactivate();
                Context.Get<OpenInventory>().Execute(InventoryTabType.Rewardables);
            }
            dailyDealController.UpdateDailyDeal();
        }

        private void OnPurchase()
        {
            // Input is unblocked by a later OnDailyDealUpdate once the model is no longer
            // outdated.
            blockingPanel.BlockInteraction(true);
            StartCoroutine(dailyDealController.StartPurchase(trackingSource));
        }
    }
}
