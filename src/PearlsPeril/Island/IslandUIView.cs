/*
 * Drives the island's main HUD. Awake injects services, Start wires the HUD buttons and sets up
 * the shop, inventory, journal and booster state, and Init, called later with the sale theme
 * assets, finishes the parts that need the island scene: particle targets, music, the inbox
 * indicator and the time-limited offer button. Most button handlers deselect the current iso item,
 * send a tracking event and load a popup scene, and some subscribe to that popup's close signal to
 * refresh a badge. A shared openShopCount, fed by three shop panels' open and disabled signals,
 * decides whether the resource blocker shows and whether the main camera renders. OnDestroy
 * removes the subscriptions made on external services and shops.
 */
namespace PearlsPeril.Island
{
    using System;
    using System.Collections;
    using System.Linq;
    using Logging;
    using MultiFriendSelector;
    using Shared;
    using Alsanor.Coroutines;
    using Alsanor.Signals;
    using Alsanor.UnityFramework;
    using ExtensionMethods;
    using BoosterTokens;
    using Config;
    using GameState;
    using Island;
    using Island.Inventory;
    using Island.IsoItems;
    using Journal;
    using Localization;
    using SceneBrowser;
    using global::Shared.Audio;
    using Island.WhatsNewVideoPopup;
    using Alsanor.MinMVC;
    using Alsanor.UguiExtensions.SpriteLibrary;
    using global::Shared.Scripts.DataStructures;
    using Shop;
    using TMPro;
    using DailyPuzzle;
    using Events;
    using HelpShift;
    using UnityEngine;
    using UnityEngine.UI;

    public class IslandUIView : ContextBehaviour
    {
        #region Var

        public CanvasGroup mainCanvasGroup;
        public GameObject blockingPanel;
        public GameObject blockingPanelSpinner;
        public Button friendsBtn;
        public GameObject friendsBlockingBtn;
        public Animation friendsAnim;
        public Button playBtn;
        public Button journalBtn;

        public Image imageJournalNotification;
        public TMP_Text textJournalNotification;

        public Button settingsBtn;
        public Button dailyPuzzleBtn;
        public Button achievementsBtn;
        public Button eventsBtn;
        public Image eventsButtonIcon;

        public GameObject activeBoosterContainer;
        public Image activeBoosterIcon;
        public TMP_Text activeBoosterTimer;
        public SpriteLibrary boosterSpriteLibrary;

        [Inject] public ISceneService sceneService;
        [Inject] public ISceneManager sceneManager;
        [Inject] public ShopUnlockService shopUnlockService;
        [Inject] public FacebookService facebookService;
        [Inject] public IIAPModel iapModel;
        [Inject] public ILocalizationService localizationService;
        [Inject] public SalesManager salesManager;
        [Inject] public TrackingService trackingService;
        [Inject] public EventService eventService;
        [Inject] public IHelpshiftService helpshiftService;
        [Inject] public IPPTime ppTime;
        [Inject] public IBoosterTokenService boosterTokenService;
        [Inject] public ICameraResolver cameraResolver;
        [Inject] public IRecentlyAddedRewardables recentlyAddedRewardables;

        [HideInInspector] [Inject] public AudioController audioController;

        public Button tloBtn;
        public TMP_Text tloTimeLabel;

        public Image resourcePanelBlocker;
        public Button inventoryBtn;
        public Image imageInventoryNotification;
        public Button buttonShop;
        public Image imageShopNotification;
        public PanelResources panelResources;
        public PanelFriends panelFriends;

        public Button notificationInboxBtn;
        public GameObject notificationInboxIndicator;

        public Button decoTutorialButton;

        /// <summary>
        /// Dispatched by SetupResourcePanelBlocker with true while at least one registered shop is
        /// open and false otherwise, including once from Start.
        /// </summary>
        public PPSignal<bool> onShopsOpen = new PPSignal<bool>();

        /// <summary>
        /// Holds the booster token timer subscriptions returned by AddTimerListeners;
        /// ClearBoosterTokenTimerListeners disposes them.
        /// </summary>
        private readonly DisposableList listeners = new DisposableList();
        private SaleThemeAssets saleAssets;
        private Camera mainCamera;
        /// <summary>
        /// Number of registered shop panels currently counted as open; HandleShopOpenedSignal
        /// raises it and HandleShopClosedSignal lowers it.
        /// </summary>
        private int openShopCount;
        /// <summary>
        /// Tracks the friends bar state so OnFriendsBtnClicked knows whether to play the slide
        /// forward or backward.
        /// </summary>
        private bool friendsPanelOpen;
        private UnityTimer tloTimer;

        #endregion

        /// <summary>
        /// Created on first access only, so the one-second tick listener is attached once no matter
        /// how often SetupTlo restarts the countdown.
        /// </summary>
        private UnityTimer TloTimer
        {
            get
            {
                if (tloTimer == null)
                {
                    tloTimer = new UnityTimer(gameObject, 1f);
                    tloTimer.OnTick.AddListener(UpdateTloLabel);
                }
                return tloTimer;
            }
        }

        #region Unity lifecycle

        private void Awake()
        {
            // Fills the [Inject] fields; Start and every handler rely on them, so this has to run
            // before any of them.
            Context.Inject(this);
            // The outside-tap blocker and the booster badge start hidden; OnFriendsBtnClicked and
            // SetupBoosterTokenUi show them when needed.
            friendsBlockingBtn.SetActive(false);
            activeBoosterContainer.SetActive(false);
        }

        private void Start()
        {
            friendsBtn.onClick.AddListener(OnFriendsBtnClicked);
            playBtn.onClick.AddListener(OnPlayBtnClicked);
            journalBtn.onClick.AddListener(OnJournalBtnClicked);
            settingsBtn.onClick.AddListener(OnSettingsBtnClicked);
            dailyPuzzleBtn.onClick.AddListener(OnDailyPuzzleBtnClicked);
            buttonShop.onClick.AddListener(OnHandleShopBtnClicked);
            achievementsBtn.onClick.AddListener(OnAchievementBtnClicked);
            decoTutorialButton.onClick.AddListener(OnDecorationTutorialBtnClicked);

            inventoryBtn.onClick.AddListener(HandleInventoryButton);
            notificationInboxBtn.onClick.AddListener(NotificationInboxClicked);
            tloBtn.onClick.AddListener(OnTloBtnClicked);

            // Cached before SetupResourcePanelBlocker, which turns this camera off while shops are
            // open.
            mainCamera = cameraResolver.Camera;

            // Runs while openShopCount is still zero, so the blocker starts hidden, the camera
            // stays enabled and onShopsOpen receives false.
            SetupResourcePanelBlocker();
            SetupEventButton();

            // Each coroutine waits for its shop panel to exist, then hooks that panel's open and
            // close signals into the shared counter.
            StartCoroutine(RegisterShopRoutine<IslandShopRoot>());
            StartCoroutine(RegisterShopRoutine<EnergyShopUIRoot>());
            StartCoroutine(RegisterShopRoutine<CurrencyShopUIRoot>());

            SetupShopNotification();
            SetupInventoryNotification();
            SetupJournalNotification();


            // The activation signal is subscribed only when the feature is active; OnDestroy
            // checks the same flag before unsubscribing.
            if (boosterTokenService.IsFeatureActive)
            {
                boosterTokenService.OnBoosterTokenActivatedSignal.AddListener(SetupBoosterTokenUi);
                SetupBoosterTokenUi();
            }
        }

        public SpriteLibrary BoosterSpriteLibrary
        {
            get => boosterSpriteLibrary;
            set => boosterSpriteLibrary = value;
        }

        /// <summary>
        /// Runs again on every token activation. It hides the badge when no token is active;
        /// otherwise it sets the icon from the token type and replaces any earlier timer
        /// subscriptions, so a reactivation does not stack a second set of countdown callbacks.
        /// </summary>
        private void SetupBoosterTokenUi()
        {
            var hasActiveToken = boosterTokenService.HasActiveToken;
            activeBoosterContainer.SetActive(hasActiveToken);
            if (hasActiveToken == false)
            {
                return;
            }

            var spriteName = BoosterTokenId.TypeToSpriteName(boosterTokenService.ActiveTokenType);
            activeBoosterIcon.SetSprite(boosterSpriteLibrary.FindSprite(spriteName));
            ClearBoosterTokenTimerListeners();
            var boosterTokenTimerListeners = boosterTokenService
                .AddTimerListeners(HandleBoosterTokenTimerUpdated, HandleBoosterTokenTimerFinished);
            listeners.AddRange(boosterTokenTimerListeners);
        }


        /// <summary>
        /// Called when the token's countdown ends; hides the badge and drops the timer
        /// subscriptions until the next activation.
        /// </summary>
        private void HandleBoosterTokenTimerFinished()
        {
            activeBoosterContainer.SetActive(false);
            ClearBoosterTokenTimerListeners();
        }

        private void HandleBoosterTokenTimerUpdated(TimeSpan remainingTime)
        {
            activeBoosterTimer.text = remainingTime.ToHourAndMinuteAndSecondsString(true);
        }

        private void ClearBoosterTokenTimerListeners()
        {
            listeners.Dispose();
        }


        /// <summary>
        /// Points the iso effects controller's particle targets at the matching currency icons in
        /// the resource panel. It uses Get rather than Await, so IslandIsoRoot has to be present
        /// when Init runs.
        /// </summary>
        private void SetUpResourceParticleTargets()
        {
            IsoItemEffectsController itemEffects = sceneManager.Get<IslandIsoRoot>().isoItemEffectsController;

            itemEffects.cashParticleTarget = panelResources.GetCurrencyTargetTransform("cash");
            itemEffects.coinsParticleTarget = panelResources.GetCurrencyTargetTransform("coins");
            itemEffects.energyParticleTarget = panelResources.GetCurrencyTargetTransform("energy");
            itemEffects.prestigeParticleTarget = panelResources.GetCurrencyTargetTransform("prestige");
        }

        private IEnumerator RegisterShopRoutine<T>() where T : AShopPanel
        {
            Wooroutine<T> shopWoo = sceneManager.Await<T>();
            yield return shopWoo;

            T shop = shopWoo.ReturnValue;
            // A shop that is already showing when registration completes never sends its opened
            // signal to this view, so it is counted here; otherwise closing it would push
            // openShopCount below zero.
            if (shop.gameObject.activeInHierarchy)
            {
                HandleShopOpenedSignal();
            }

            // onDisabledSignal counts as closing, so a shop hidden by deactivation also lowers the
            // counter.
            shopWoo.ReturnValue.onDisabledSignal.AddListener(HandleShopClosedSignal);
            shopWoo.ReturnValue.shopOpenedSignal.AddListener(HandleShopOpenedSignal);
        }

        /// <summary>
        /// Uses Get rather than Await, so a shop that was never loaded fails the Unity null check
        /// and is skipped.
        /// </summary>
        private void UnregisterFromShop<T>() where T : AShopPanel
        {
            T shopScene = sceneManager.Get<T>();
            if (shopScene)
            {
                shopScene.onDisabledSignal.RemoveListener(HandleShopClosedSignal);
                shopScene.shopOpenedSignal.RemoveListener(HandleShopOpenedSignal);
            }
        }

        private void UnregisterFromShops()
        {
            UnregisterFromShop<IslandShopRoot>();
            UnregisterFromShop<EnergyShopUIRoot>();
            UnregisterFromShop<CurrencyShopUIRoot>();
        }
        #endregion

        /// <summary>
        /// saleAssets is stored before SetupTlo runs, because SetupTlo reads it for the offer
        /// button icon.
        /// </summary>
        public void Init(SaleThemeAssets saleAssets)
        {
            this.saleAssets = saleAssets;

            panelFriends.Init();
            SetupNotificationInboxIndicator();
            SetUpResourceParticleTargets();
            PlayMusic();
            SetupTlo();
        }

        public void PlayMusic()
        {
            this.audioController.PlayMusic("island1.mp3");
        }

        /// <summary>
        /// Shows the full-screen blocking panel with the spinner off by default; UnblockInteraction
        /// hides both.
        /// </summary>
        public void BlockInteraction(bool displaySpinner = false)
        {
            blockingPanel.SetActive(true);
            blockingPanelSpinner.SetActive(displaySpinner);
        }

        public void UnblockInteraction()
        {
            blockingPanel.SetActive(false);
            blockingPanelSpinner.SetActive(false);
        }

        private void SetupShopNotification()
        {
            if (imageShopNotification)
            {
                // The badge mirrors whether the shop unlock service reports a new iso item, and it
                // is re-read each time a shop closes.
                imageShopNotification.gameObject.SetActive(shopUnlockService.NewIsoItemAvailable);
            }
        }


        /// <summary>
        /// Public so callers can refresh the badge after rewardables change; the null check lets
        /// the view run without the badge assigned.
        /// </summary>
        public void SetupInventoryNotification()
        {
            if (imageInventoryNotification)
            {
                imageInventoryNotification.gameObject
                    .SetActive(recentlyAddedRewardables.NewRewarablesAvailable);
            }
        }

        public void SetupJournalNotification()
        {
            // Counts chapters with a pending journal puzzle, so a count of 3 shows the badge
            // reading "3". At 0 the badge is hidden, though its text is still set to "0". It runs
            // again when the journal closes.
            int puzzlesWithPendingJournalActivity = sceneService.ChapterIdListWithPendingJournalPuzzle.Count();
            imageJournalNotification.gameObject.SetActive(puzzlesWithPendingJournalActivity > 0);
            textJournalNotification.text = puzzlesWithPendingJournalActivity.ToString();
        }

        private void HandleInventoryButton()
        {
            // Clears the iso selection before the inventory opens.
            Context.Get<DeselectCurrentSelectedIsoItem>().Execute();

            Context.Get<OpenInventory>().Execute();
            trackingService.Track("ui_usage__show_inventory");
        }

        /// <summary>
        /// The event button stays hidden unless an event is active; only then does it get its icon
        /// from the active event's bundle and a click listener.
        /// </summary>
        private void SetupEventButton()
        {
            var hasActiveEvent = eventService.HasActiveEvent;
            eventsBtn.gameObject.SetActive(hasActiveEvent);
            if (hasActiveEvent)
            {
                var icon = eventService.ActiveEventBundle.GetSprite("ev-main-island-icon.png");
                eventsButtonIcon.SetSprite(icon);
                eventsBtn.onClick.AddListener(EventButtonClicked);
            }
        }

        private void EventButtonClicked()
        {
            trackingService.Track("ui_usage__events_open_iso");
            sceneManager.LoadScene<EventsMainPopupRoot>();
        }

        #region Button events

        private void OnFriendsBtnClicked()
        {
            // Toggles the friends bar with one clip, setting the state's speed to 1 or -1: it
            // plays forward from the start to open and backward from the end to close.
            AnimationState anim = friendsAnim[friendsAnim.clip.name];
            var direction = !this.friendsPanelOpen ? 1f : -1f;
            if (direction == -1)
            {
                anim.time = anim.length;
            }

            anim.speed = direction;
            friendsAnim.Play();
            // The state flips before the wiring below, so the branch matches the new state.
            this.friendsPanelOpen = !this.friendsPanelOpen;

            IslandUIRoot scene = sceneManager.Get<IslandUIRoot>();
            // While the bar is open, the blocking button and the scene's back signal both call
            // this method, so tapping outside or pressing back closes it; closing removes both
            // listeners so the next open adds them once.
            if (this.friendsPanelOpen)
            {
                this.friendsBlockingBtn.SetActive(true);
                this.friendsBlockingBtn.GetComponent<Button>().onClick.AddListener(OnFriendsBtnClicked);
                trackingService.Track("ui_usage__iso_open_friendsbar");
                scene.onBackButtonSignal.AddListener(OnFriendsBtnClicked);
            }
            else
            {
                this.friendsBlockingBtn.SetActive(false);
                this.friendsBlockingBtn.GetComponent<Button>().onClick.RemoveListener(OnFriendsBtnClicked);
                scene.onBackButtonSignal.RemoveListener(OnFriendsBtnClicked);
            }
        }

        /// <summary>
        /// Input stays blocked while the scene browser loads so a second tap cannot start another
        /// transition.
        /// </summary>
        private void OnPlayBtnClicked()
        {
            BlockInteraction();
            Context.Get<DeselectCurrentSelectedIsoItem>().Execute();
            trackingService.Track("ui_usage__iso_open_scenebrowser");
            sceneManager.LoadScene<SceneBrowserRoot>(false);
        }

        private void OnJournalBtnClicked()
        {
            trackingService.Track("ui_usage__iso_open_journal");
            // Subscribes to the journal's closed signal once the journal has initialized, so the
            // pending-puzzle badge refreshes when the journal closes.
            sceneManager.LoadSceneAndAwaitInitialization<JournalRoot>(true)
                .OnComplete += rootWoo => { rootWoo.ReturnValue.closedSignal.AddListener(HandleJournalClosedSignal); };
        }

        private void OnSettingsBtnClicked()
        {
            trackingService.Track("ui_usage__iso_open_settings");
            sceneManager.LoadScene<SettingsUIRoot>();
        }

        private void OnDailyPuzzleBtnClicked()
        {
            Context.Get<DeselectCurrentSelectedIsoItem>().Execute();
            trackingService.Track("ui_usage__iso_open_daily_puzzle");
            // The popup is shown only after its scene finishes initializing.
            sceneManager.LoadSceneAndAwaitInitialization<DailyPuzzlePopupRoot>(true).OnComplete +=
                rootWoo => { rootWoo.ReturnValue.Show(); };
        }


        private void OnTloBtnClicked()
        {
            Context.Get<DeselectCurrentSelectedIsoItem>().Execute();
            // AddListenerOnce runs SetupTlo a single time when the sales popup is disabled,
            // refreshing the offer button's state.
            sceneManager.LoadSceneAndAwaitInitialization<SalesUIRoot>(true)
                .OnComplete += rootWoo => { rootWoo.ReturnValue.onDisabledSignal.AddListenerOnce(HandleSalesPopupClosed); };
        }

        private void OnHandleShopBtnClicked()
        {
            Context.Get<DeselectCurrentSelectedIsoItem>().Execute();
            trackingService.Track("ui_usage__open_shop_ui");
            sceneManager.LoadSceneAndAwaitInitialization<IslandShopRoot>(true)
                .OnComplete += rootWoo => { rootWoo.ReturnValue.Show(); };
        }

        private void OnAchievementBtnClicked()
        {
            trackingService.Track("ui_usage__iso_open_achievement");
            sceneManager.LoadScene<AchievementsUIRoot>();
        }

        private void OnDecorationTutorialBtnClicked()
        {
            sceneManager.LoadScene<DecorationTutorialVideoPopupRoot>();
        }

        private void NotificationInboxClicked()
        {
            trackingService.Track("ui_usage__iso_open_mfs");
            sceneManager
                .LoadSceneAndAwaitInitialization<NotificationsInboxPopupRoot>(true)
                .OnComplete += rootWoo =>
                {
                    rootWoo.ReturnValue.Init(FacebookRequestService.RequestType.send_energy);
                };
        }

        #endregion

        #region Shop indicator events

        /// <summary>
        /// Re-reads the new-item badge on each close, then lowers the open count.
        /// </summary>
        private void HandleShopClosedSignal()
        {
            SetupShopNotification();
            --openShopCount;

            SetupResourcePanelBlocker();
        }

        private void HandleShopOpenedSignal()
        {
            ++openShopCount;

            SetupResourcePanelBlocker();
        }

        /// <summary>
        /// Any open shop shows the resource blocker and disables the main camera. With two shops
        /// open the count is 2; closing one leaves 1, so both stay that way until the second one
        /// closes. The Unity null checks let a view without a blocker or camera skip those steps.
        /// </summary>
        private void SetupResourcePanelBlocker()
        {
            bool showResources = openShopCount > 0;

            onShopsOpen.Dispatch(showResources);

            if (resourcePanelBlocker && resourcePanelBlocker.gameObject)
            {
                resourcePanelBlocker.gameObject.SetActive(showResources);
            }

            if (mainCamera)
            {
                mainCamera.enabled = !showResources;
            }
        }

        #endregion

        #region Journal Indicator

        private void HandleJournalClosedSignal()
        {
            SetupJournalNotification();
        }

        #endregion

        #region Notification Inbox Indicator

        /// <summary>
        /// The Facebook inbox listener and the request fetch happen only when user data exists,
        /// while the Helpshift listener is always added; the indicator is then drawn once from the
        /// current counts.
        /// </summary>
        private void SetupNotificationInboxIndicator()
        {
            if (facebookService.HasUserData)
            {
                facebookService.facebookRequestService.updatedInbox.AddListener(OnInboxUpdated);
                facebookService.facebookRequestService.FbAppRequests();
            }

            helpshiftService.OnMessageCountChanged.AddListener(OnInboxUpdated);
            UpdateNotificationInboxIndicator();
        }

        /// <summary>
        /// Ignores the passed count and re-reads both sources, since each signal reports only its
        /// own side.
        /// </summary>
        private void OnInboxUpdated(int messageCount)
        {
            UpdateNotificationInboxIndicator();
        }

        private void UpdateNotificationInboxIndicator()
        {
            int pendingRequest = facebookService.facebookRequestService.RequestCount;
            int unreadRespond = helpshiftService.GetInboxMessageCount();

            // Sum of pending Facebook requests and unread Helpshift messages; 2 + 0 = 2 shows the
            // dot, while 0 + 0 hides it.
            int newNotificationCount = pendingRequest + unreadRespond;
            bool hasNewNotification = newNotificationCount > 0;

            notificationInboxIndicator.SetActive(hasNewNotification);
        }

        #endregion

        #region TLO

        /// <summary>
        /// Shows the offer button only when an offer exists, has been seen and IAP is set up.
        /// Otherwise it hides the button and, if an offer exists, waits for
        /// hasSeenTimeLimitedOfferSignal to retry. It also runs when the sales popup closes and
        /// when a timer tick finds the offer gone.
        /// </summary>
        private void SetupTlo()
        {
            // Without the button or the label assigned, the offer UI is skipped entirely.
            if (!tloBtn || !tloTimeLabel)
            {
                return;
            }

            var tlo = salesManager.TimeLimitedOffer;
            if (tlo != null && salesManager.HasSeenTLO(tlo) && iapModel.IsSetup)
            {
                TimeSpan span;
                DateTime saleEndDate = salesManager.GetEndDateForTLO(tlo);
                // One second is taken off the end time before measuring. An end of 18:00:00 UTC
                // with now at 10:00:00 gives 7:59:59, which is under a day, so the countdown runs.
                var utcTime = saleEndDate.AddSeconds(-1);
                span = utcTime.Subtract(ppTime.UtcNow);
                if (span.TotalDays <= 1d)
                {
                    // Starts the lazily created one-second timer with the remaining span; its
                    // ticks reach UpdateTloLabel.
                    TloTimer.Start(span);
                    TloTimer.ForceUpdate();
                }
                else
                {
                    // Offers ending more than a day away show a fixed localized text instead of a
                    // countdown.
                    tloTimeLabel.text = localizationService.GetText("popup.anniversary_offer.sale");
                }

                tloBtn.gameObject.SetActive(true);
                if (saleAssets != null)
                {
                    tloBtn.image.SetSprite(saleAssets.icon);
                }
            }
            else
            {
                tloBtn.gameObject.SetActive(false);
                if (tlo != null)
                {
                    salesManager.hasSeenTimeLimitedOfferSignal.AddListener(SetupTlo);
                }
            }
        }

        private void UpdateTloLabel(TimeSpan timeSpan)
        {
            // Each tick checks that the offer still exists; once it is gone, SetupTlo runs and
            // takes its else branch, hiding the button.
            if (salesManager.TimeLimitedOffer != null)
            {
                tloTimeLabel.text = timeSpan.ToString(2);
            }
            else
            {
                SetupTlo();
            }
        }
        #endregion

        public void HandleSalesPopupClosed()
        {
            SetupTlo();
        }

        private void OnDestroy()
        {
            // Shops are looked up with Get here, so only loaded shops are unsubscribed.
            UnregisterFromShops();

            if (facebookService != null)
            {
                // Removed whether or not SetupNotificationInboxIndicator added it, since that
                // depended on user data.
                facebookService.facebookRequestService.updatedInbox.RemoveListener(OnInboxUpdated);
            }

            if (helpshiftService != null)
            {
                helpshiftService.OnMessageCountChanged.RemoveListener(OnInboxUpdated);
            }

            if (salesManager != null)
            {
                salesManager.hasSeenTimeLimitedOfferSignal.RemoveListener(SetupTlo);
            }

            // Same feature check as Start, matching the subscription made there.
            if (boosterTokenService.IsFeatureActive)
            {
                ClearBoosterTokenTimerListeners();
                boosterTokenService.OnBoosterTokenActivatedSignal.RemoveListener(SetupBoosterTokenUi);
            }
        }
    }
}
