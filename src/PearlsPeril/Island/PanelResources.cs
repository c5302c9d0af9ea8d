/*
 * Keeps the island's resource bar in sync with the resource, energy and booster-token services,
 * and opens shops from it. Awake injects dependencies and fills the currency labels from current
 * values. Start subscribes to change events and wires the buttons. OnEnable builds the energy
 * panel, which rebuilds itself through UpdateEnergyPanel when unlimited energy or a booster token
 * starts. The currency icons also serve as fly-to targets for reward sprites that travel from a
 * source image to them.
 */
using PearlsPeril.GameState;
using PearlsPeril.BoosterTokens;
using PearlsPeril.DailyDeals;
using PearlsPeril.Shared;
using PearlsPeril.Shop;
using PearlsPeril.Tracking;
using Shared.Scripts.DataStructures;
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;

namespace PearlsPeril.Island
{
    public class PanelResources : ContextBehaviour
    {
        /// <summary>
        /// Chooses between the current unlimited-energy panel and the OLD one in SetupEnergyPanel
        /// and HandleUnlimitedEnergyTimerUpdate.
        /// </summary>
        private bool HasBoosterTokenFeatureEnabled => boosterTokenService.IsFeatureActive;

        /// <summary>
        /// These icons double as animation targets: Awake registers them in targetImageDict under
        /// "cash", "coins", "energy" and "prestige".
        /// </summary>
        public Image iconCash;
        public Image iconCoins;
        public Image iconEnergy;
        public Image iconPrestige;

        [SerializeField] private TMP_Text labelBadges = null;
        [SerializeField] private TMP_Text labelCash = null;
        [SerializeField] private TMP_Text labelCoins = null;
        [SerializeField] private TMP_Text labelEnergy = null;
        [SerializeField] private TMP_Text labelEnergyRefillProgress = null;
        [SerializeField] private TMP_Text labelPrestige = null;

        [SerializeField] private Image imagePrestigeProgress = null;

        [SerializeField] private Button buttonPrestige = null;
        [SerializeField] private Button buttonBadges = null;
        [SerializeField] private Button buttonEnergy = null;
        [SerializeField] private Button buttonCash = null;
        [SerializeField] private Button buttonCoins = null;

        // Energy Panels
        [SerializeField] private GameObject energyPanel = null;
        [SerializeField] private Image energyProgressImage = null;
        [SerializeField] private GameObject unlimitedEnergyOfferPanel = null;
        [SerializeField] private GameObject unlimitedEnergyActivePanel = null;
        [SerializeField] private TMP_Text unlimitedEnergyActiveTimerLabel = null;

        /// <summary>
        /// Shown instead of unlimitedEnergyActivePanel while the booster token feature is off,
        /// together with the OLD progress image below.
        /// </summary>
        [SerializeField] private GameObject unlimitedEnergyActivePanelOLD = null;
        [SerializeField] private Image unlimitedEnergyActiveTimerProgressImage = null;
        [SerializeField] private Image unlimitedEnergyActiveTimerProgressImageOLD = null;

        [Inject] public IResourceManager resourceManager;
        [Inject] public EnergyManager energyManager;
        [Inject] public ISceneService sceneService;
        [Inject] public ISceneManager sceneManager;
        [Inject] public TrackingService tracking;
        [Inject] public IBoosterTokenService boosterTokenService;
        [Inject] public IDailyDealModel dailyDealModel;

        /// <summary>
        /// Whole numbers with group separators, e.g. 12345 becomes 12,345 in an English culture.
        /// </summary>
        private const string FORMAT = "N0";
        /// <summary>
        /// Holds the disposables returned by AddTimerListeners while unlimited energy runs; they
        /// are disposed on every rebuild of the energy panel and on destroy.
        /// </summary>
        private readonly DisposableList listeners = new DisposableList();
        /// <summary>
        /// Filled once in Awake and read by GetCurrencyTargetTransform and GiveCurrencyAnimation.
        /// </summary>
        private readonly Dictionary<string, Image> targetImageDict = new Dictionary<string, Image>();

        private void Awake()
        {
            // Injection happens here because OnEnable, which Unity calls after Awake and before
            // Start, already uses the injected services.
            Context.Inject(this);

            // setup target images
            targetImageDict["cash"] = iconCash;
            targetImageDict["coins"] = iconCoins;
            targetImageDict["energy"] = iconEnergy;
            targetImageDict["prestige"] = iconPrestige;

            // A delta of 0 fills the labels with current values, so they are correct before Start
            // subscribes to changes.
            HandleBadgesChanged(resourceManager.Badges, 0);
            HandleCashChanged(resourceManager.Cash, 0);
            HandleCoinsChanged(resourceManager.Coins, 0);
            HandlePrestigeChanged(resourceManager.Prestige, 0);
        }

        private void Start()
        {
            resourceManager.BadgesChanged += HandleBadgesChanged;
            resourceManager.CashChanged += HandleCashChanged;
            resourceManager.CoinsChanged += HandleCoinsChanged;
            resourceManager.PrestigeChanged += HandlePrestigeChanged;

            // Both buttons open the same how-to-play popup, and OnShopsOpen disables both while
            // shops are open.
            buttonPrestige.onClick.AddListener(ShowHowToPlayPopup);
            buttonBadges.onClick.AddListener(ShowHowToPlayPopup);

            // Applies the closed-shop state before listening for the island view's shop events.
            OnShopsOpen(false);

            IslandUIView islandWindow = sceneManager.Get<IslandUIRoot>().islandUIView;
            islandWindow.onShopsOpen.AddListener(OnShopsOpen);

            buttonCoins.onClick.AddListener(() =>
            {
                ShowMoneyPopUp("coins", TrackingSource.FROM_ISLAND);
            });

            buttonCash.onClick.AddListener(() =>
            {
                ShowMoneyPopUp("cash", TrackingSource.FROM_ISLAND);
            });

            // Loads the energy shop, hides the currency shop if it is loaded so the two never show
            // together, then shows the energy shop tagged as opened from the island.
            buttonEnergy.onClick.AddListener(() =>
            {
                tracking.Track("ui_usage__open_store");
                sceneManager.LoadSceneAndAwaitInitialization<EnergyShopUIRoot>(true, true).OnComplete += root =>
                {
                    CurrencyShopUIRoot currencyRoot = sceneManager.Get<CurrencyShopUIRoot>();
                    if (currencyRoot)
                    {
                        currencyRoot.gameObject.SetActive(false);
                    }

                    root.ReturnValue.Show(TrackingSource.FROM_ISLAND);
                };
            });
        }

        // Energy Panel
        #region Energy Panel

        private void OnEnable()
        {
            // Runs on every enable, so coming back to the island re-evaluates which energy panel
            // to show.
            SetupEnergyPanel();
        }

        /// <summary>
        /// Rebuild entry point for the activation signals and the timer listeners. It removes the
        /// energy-change and activation subscriptions and disposes the timer listeners before
        /// running setup again.
        /// </summary>
        private void UpdateEnergyPanel()
        {
            energyManager.Changed -= HandleEnergyChanged;
            boosterTokenService.OnUnlimitedEnergyActivatedSignal.RemoveListener(UpdateEnergyPanel);
            boosterTokenService.OnBoosterTokenActivatedSignal.RemoveListener(UpdateEnergyPanel);
            listeners.Dispose();

            SetupEnergyPanel();
        }

        private void SetupEnergyPanel()
        {
            // This assumes boosterToken and unlimited are not overlapping in time at all
            bool shouldShowUnlimitedEnergyOfferPanel = !
                boosterTokenService.HasUnlimitedEnergyRunning && !boosterTokenService.HasActiveToken;

            // This assumes short circuiting does not matter
            shouldShowUnlimitedEnergyOfferPanel = !(!(energyManager.CanBuyUnlimitedEnergy60
                                                      || energyManager.IsFreeUnlimitedEnergy60Available) ||
                                                    !shouldShowUnlimitedEnergyOfferPanel);

            // energyPanel is hidden while the timer runs, and the feature flag picks which of the
            // two active panels replaces it.
            bool hasTimerRunning = boosterTokenService.HasUnlimitedEnergyRunning;

            energyPanel.SetActive(!hasTimerRunning);
            unlimitedEnergyOfferPanel.SetActive(shouldShowUnlimitedEnergyOfferPanel);
            unlimitedEnergyActivePanel.SetActive(hasTimerRunning && HasBoosterTokenFeatureEnabled);
            unlimitedEnergyActivePanelOLD.SetActive(hasTimerRunning && !HasBoosterTokenFeatureEnabled);



            if (hasTimerRunning)
            {

                // The first callback receives the remaining time on each update. The second is
                // UpdateEnergyPanel, so the panel rebuilds whenever the service invokes it.
                var timerListeners = boosterTokenService.AddTimerListeners(
                    HandleUnlimitedEnergyTimerUpdate,
                    UpdateEnergyPanel
                );

                listeners.AddRange(timerListeners);
                // Pushes an immediate update so the timer label and bar show a value without
                // waiting for the next tick.
                boosterTokenService.ForceTokenTimerUpdate();
            }
            else
            {
                // While no timer runs, starting unlimited energy or a token rebuilds the panel
                // into the timer branch.
                boosterTokenService.OnUnlimitedEnergyActivatedSignal.AddListener(UpdateEnergyPanel);
                boosterTokenService.OnBoosterTokenActivatedSignal.AddListener(UpdateEnergyPanel);

                // Unlimited energy is not running
                energyManager.Changed += HandleEnergyChanged;
                energyManager.RefillTimer.OnTick.AddListener(HandleEnergyRefillTimerUpdate);
                // Refreshes the label, refill indicator and bar at once, with delta 0.
                HandleEnergyChanged(newValue: energyManager.CurrentEnergy, delta: 0);
            }
        }

        #endregion
        // =============

        // Currency Updates
        #region Currency Updates

        private void HandleBadgesChanged(int newValue, int delta)
        {
            labelBadges.text = newValue.ToString(FORMAT);
        }

        private void HandleCoinsChanged(int newValue, int delta)
        {
            labelCoins.text = newValue.ToString(FORMAT);
        }

        private void HandleCashChanged(int newValue, int delta)
        {
            labelCash.text = newValue.ToString(FORMAT);
        }

        private void HandleEnergyChanged(int newValue, int delta)
        {
            labelEnergy.text = newValue.ToString(FORMAT);
            // The refill countdown's parent is visible only while energy needs a refill and
            // unlimited energy is off.
            labelEnergyRefillProgress.transform.parent.gameObject.SetActive(energyManager.NeedsRefill && !boosterTokenService.HasUnlimitedEnergyRunning);
            energyProgressImage.fillAmount = energyManager.CurrentEnergyNormalized;
        }

        private void HandlePrestigeChanged(int newValue, int delta)
        {
            labelPrestige.text = newValue.ToString(FORMAT);

            // Progress comes from the scene service rather than from newValue, and is refreshed on
            // each prestige change.
            UpdatePrestigeProgress();
        }

        private void UpdatePrestigeProgress()
        {
            imagePrestigeProgress.fillAmount = sceneService.IslandPrestigeProgress;
        }

        #endregion
        // =============

        // Energy Updates
        #region Energy Updates

        // Timer updates without any logic e.g. all guards should be in Update functions
        // Guards don't work with subscription and unsubscription because it is three levels of timespan propagation! Don't!
        // Error prone! just set all logic to lowest level which has only display code!!
        private void HandleEnergyRefillTimerUpdate(TimeSpan timeTillRefill)
        {
            labelEnergyRefillProgress.transform.parent.gameObject.SetActive(energyManager.NeedsRefill && !boosterTokenService.HasUnlimitedEnergyRunning);
            labelEnergyRefillProgress.text = timeTillRefill.ToMinuteAndSecondsString(true);
        }

        private void HandleUnlimitedEnergyTimerUpdate(TimeSpan timespan)
        {
            // Updates that arrive after unlimited energy has stopped are ignored, and the panel
            // stays as it is until it rebuilds.
            if (!boosterTokenService.HasUnlimitedEnergyRunning)
            {
                return;
            }

            if (!HasBoosterTokenFeatureEnabled)
            {
                // Fill is remaining seconds over the configured duration: 1800 seconds left of a
                // duration of 3600 gives 0.5.
                unlimitedEnergyActiveTimerProgressImageOLD.fillAmount =
                    (float)(timespan.TotalSeconds / energyManager.UnlimitedEnergyConfig.duration);
            }
            else
            {
                // The current panel also shows the remaining time in hours, minutes and seconds,
                // with the same fill rule for its bar.
                unlimitedEnergyActiveTimerLabel.text = timespan.ToHourAndMinuteAndSecondsString(true);
                unlimitedEnergyActiveTimerProgressImage.fillAmount =
                    (float)(timespan.TotalSeconds / energyManager.UnlimitedEnergyConfig.duration);
            }
        }

        #endregion
        // =============

        // UI Events
        #region UI Events

        private void OnShopsOpen(bool isOpen)
        {
            // Unity's null check skips a button that is unassigned or destroyed.
            if (buttonPrestige)
            {
                buttonPrestige.interactable = !isOpen;
            }

            if (buttonBadges)
            {
                buttonBadges.interactable = !isOpen;
            }
        }

        #endregion
        // =============

        // Shop Navigators
        #region Shop Navigators

        private void ShowMoneyPopUp(string category, TrackingSource paymentDetailsTrackingSource)
        {
            tracking.Track("ui_usage__open_store");
            // Once the currency shop is initialized, the energy shop is hidden if it is loaded, so
            // only one shop shows.
            sceneManager.LoadSceneAndAwaitInitialization<CurrencyShopUIRoot>(true, true).OnComplete += root =>
            {
                EnergyShopUIRoot energyRoot = sceneManager.Get<EnergyShopUIRoot>();
                if (energyRoot)
                {
                    energyRoot.gameObject.SetActive(false);
                }

                DailyDealData dailyDeal = dailyDealModel.DailyDeal;
                // Redirects to the daily deal when an available deal's product subtype equals the
                // requested category, e.g. a coins deal turns "coins" into "dailydeal".
                if (dailyDeal.Status == DailyDealStatus.Available && dailyDeal.Product.ItemSubtype == category)
                {
                    category = "dailydeal";
                }

                root.ReturnValue.Show(category, paymentDetailsTrackingSource);
            };
        }

        private void ShowHowToPlayPopup()
        {
            sceneManager.LoadScene<HowToPlayPopupRoot>(true);
        }

        #endregion
        // =============

        private void OnDestroy()
        {
            // Unsubscribes the resource, energy and token handlers, so a destroyed panel gets no
            // further calls from these services.
            if (resourceManager != null)
            {
                resourceManager.BadgesChanged -= HandleBadgesChanged;
                resourceManager.CashChanged -= HandleCashChanged;
                resourceManager.CoinsChanged -= HandleCoinsChanged;
                resourceManager.PrestigeChanged -= HandlePrestigeChanged;
            }

            energyManager.Changed -= HandleEnergyChanged;
            energyManager.RefillTimer.OnTick.RemoveListener(HandleEnergyRefillTimerUpdate);
            boosterTokenService.OnUnlimitedEnergyActivatedSignal.RemoveListener(UpdateEnergyPanel);
            boosterTokenService.OnBoosterTokenActivatedSignal.RemoveListener(UpdateEnergyPanel);
            listeners.Dispose();
        }

        public RectTransform GetCurrencyTargetTransform(string currencyName)
        {
            // Names without an icon, such as "badges", return null instead of throwing.
            if (!targetImageDict.ContainsKey(currencyName))
            {
                return null;
            }

            return targetImageDict[currencyName].transform as RectTransform;
        }

        public IEnumerator GiveCurrencyAnimation(string currencyName, Image startingPointImage, Transform parent,
            int numberOfSprites = 2, float duration = 1, System.Action onCycleComplete = null)
        {
            // Spreads the total duration over the sprites: 2 sprites over 1 second gives 0.5
            // seconds each. With 0 sprites the loop does not run.
            var durationPerCycle = duration / numberOfSprites;

            for (int i = 0; i < numberOfSprites; i++)
            {
                // Each cycle starts a tween lasting durationPerCycle and then waits that long, so
                // the sprites fly one after another and onCycleComplete fires once per sprite. An
                // unregistered currency name throws from the dictionary indexer.
                TweenResourceImageToPanel(targetImageDict[currencyName].sprite, startingPointImage, targetImageDict[currencyName], parent, durationPerCycle, onCycleComplete);

                yield return new WaitForSeconds(durationPerCycle);
            }
        }

        private void TweenResourceImageToPanel(Sprite currencySprite, Image startingPointImage, Image targetPointImage, Transform parent, float duration, System.Action onComplete = null)
        {
            // Created on the source image's layer so the same cameras render it.
            GameObject UIGameObject = new GameObject("Reward")
            {
                layer = startingPointImage.gameObject.layer
            };
            Image icon = UIGameObject.AddComponent<Image>();
            icon.SetSprite(currencySprite);
            // Without an explicit parent, the sprite is parented to the starting image itself.
            if (!parent)
            {
                parent = startingPointImage.transform;
            }
            // SetParent with false keeps local values, and the world position is set explicitly
            // below; SetAsLastSibling draws the sprite above its siblings.
            UIGameObject.transform.SetParent(parent, false);
            UIGameObject.transform.SetAsLastSibling();

            RectTransform rectTransformIcon = icon.rectTransform;
            rectTransformIcon.transform.position = startingPointImage.transform.position;

            // make sure we are infront of the main UI Canvas
            rectTransformIcon.transform.position = new Vector3(rectTransformIcon.transform.position.x, rectTransformIcon.transform.position.y, rectTransformIcon.transform.position.z + 100);

            // get finishing position relative to starting position heading left/right
            Vector3 iconTargetPos = targetPointImage.canvas.CanvasWorldPositionForWorldPositionInOtherCanvas(targetPointImage.transform.position, startingPointImage.canvas);
            Vector3 iconTargetDir = iconTargetPos - startingPointImage.transform.position;

            // calculate point on arc between
            Vector3 pos3 = new Vector3(startingPointImage.transform.position.x, startingPointImage.transform.position.y + iconTargetDir.y / 4f, iconTargetPos.z);
            Vector3[] path = new Vector3[] { pos3, iconTargetPos };

            // A CatmullRom path goes through the control point to the target. On completion the
            // sprite is destroyed before the per-sprite callback runs.
            rectTransformIcon.DOPath(path, duration, PathType.CatmullRom)
                .SetEase(Ease.InOutSine)
                .OnComplete(() =>
                 {
                     Destroy(UIGameObject);

                     onComplete?.Invoke();
                 });
        }
    }
}
