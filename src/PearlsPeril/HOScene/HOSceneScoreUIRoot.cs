/*
 * Shows the end-of-round results for a hidden-object scene and sends the player onward.
 * SetupWithResults looks up sceneConfig first, because the badge calls need it. It then resets the
 * score to zero, fills the badges from the mastery held before the round, and starts two
 * coroutines. One counts the score and badge fills up to their final values and then dispatches
 * countUpFinishedSignal. The other sums event points and may show one milestone reward popup. The
 * buttons load the island or the scene browser, or replay, which spends energy, animates it and
 * dispatches replaySceneSignal.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using DG.Tweening;
using PearlsPeril.Backend;
using PearlsPeril.BoosterTokens;
using PearlsPeril.Config;
using PearlsPeril.Events;
using PearlsPeril.GameState;
using PearlsPeril.Interstitials;
using PearlsPeril.Island;
using PearlsPeril.Leaderboard;
using PearlsPeril.Localization;
using PearlsPeril.SceneBrowser;
using PearlsPeril.Shared;
using PearlsPeril.Shop;
using PearlsPeril.Tracking;
using Shared.Audio;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Alsanor.Common;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UguiExtensions.SpriteLibrary;
using Random = UnityEngine.Random;

namespace PearlsPeril.HOScene
{
    /**
     * Panel that's shown after a scene is completed. Give points out of a total and displays
     * earned items from high score and starting new scene.
     */
    public class HOSceneScoreUIRoot : ABaseSceneRoot
    {
        /// <summary>
        /// Dispatched at the end of the replay animation, after the panel is hidden and input is
        /// enabled again.
        /// </summary>
        public PPSignal replaySceneSignal = new PPSignal();
        /// <summary>
        /// Dispatched once the score and badge count-up has reached its final values.
        /// </summary>
        public PPSignal countUpFinishedSignal = new PPSignal();

        public Button islandButton;
        public Button sceneBrowserButton;
        public Button replaySceneButton;

        [SerializeField] private Canvas canvas;
        [SerializeField] private TextMeshProUGUI scoreLabel;

        [SerializeField] private GameObject newItemOnIslandAvailableNotification;
        [SerializeField] private Image newItemNotificationImage;
        [SerializeField] private SpriteLibrary newItemNotificationImageLibrary;

        /// <summary>
        /// One fill per badge; fill i shows the part of relative mastery that lies between i and
        /// i+1.
        /// </summary>
        [SerializeField] private ImageFillController[] badgeFills;

        [SerializeField] private ExtraRewardsPanel extraRewardsPanel;

        [SerializeField] private TextMeshProUGUI replayButtonLabel;
        [SerializeField] private TextMeshProUGUI energyConsumptionLabel;


        [SerializeField] private LeaderboardPanel leaderboard;

        [SerializeField] private EventProgressPanel eventProgressPanel;

        [SerializeField] private GameObject fullBadgeParticlesPrefab = null;

        [SerializeField] private Image doubleMasteryImage = null;

        [SerializeField] private ResourceHUDPanel resourcePanel;

        [Inject] public ILocalizationService localizationService;
        [Inject] public ISceneService sceneService;
        [Inject] public EnergyManager energyManager;
        [Inject] public ShopUnlockService shopUnlockService;
        [Inject] public IIsoItemManager isoItemManager;
        [Inject] public EventService eventService;
        [Inject] public SessionService sessionService;
        [Inject] public TrackingService trackingService;
        [Inject] public RewardService rewardService;
        [Inject] public IInterstitialsService interstitialsService;
        [Inject] public IBoosterTokenService boosterTokenService;
        [Inject] public ISceneMastery sceneMastery;

        [HideInInspector][Inject] public AudioController audioController;

        /// <summary>
        /// Looked up from the result's scene id; the badge progress calls depend on it, so it must
        /// be set before they run.
        /// </summary>
        private SceneConfigEntry sceneConfig;
        /// <summary>
        /// Category handed to the island shop when the island button is pressed; null means no
        /// category is passed.
        /// </summary>
        private string newItemsIsoShopCategoryToOpen;
        /// <summary>
        /// Badge fills at the start of the current count-up, used to find a badge that becomes full
        /// during it.
        /// </summary>
        private float[] startFillStates;
        /// <summary>
        /// Limits the full-badge effect to one per count-up; cleared when the count-up ends.
        /// </summary>
        private bool displayedFullBadgeAnimation;

        private void Start()
        {
            islandButton.onClick.AddListener(IslandButtonPressed);
            sceneBrowserButton.onClick.AddListener(SceneBrowserButtonPressed);
            replaySceneButton.onClick.AddListener(ReplaySceneButtonPressed);

            // The panel starts hidden until SetupWithResults is called.
            SetVisible(false);

            resourcePanel.Setup();
        }

        public void SetVisible(bool visible)
        {
            gameObject.SetActive(visible);
            // The energy label and double-mastery image are hidden on every call, so each showing
            // starts without them.
            energyConsumptionLabel.gameObject.SetActive(false);
            doubleMasteryImage.gameObject.SetActive(false);

            if(visible){
                SetupReplayButtonText();
            }
        }

        private void SetupReplayButtonText()
        {
            // The label shows a replay cost of 0 while unlimited energy runs, otherwise 1.
            var energyAmount = boosterTokenService.HasUnlimitedEnergyRunning ? 0 : 1;
            replayButtonLabel.text = localizationService.GetText("popup.ios.highscore.play_for", new LocaParam("amount", energyAmount));
        }

        public void SetupWithResults(HOSceneResult result)
        {
			SetVisible(true);
            // The score starts at 0 and is raised by the count-up coroutine.
            DisplayScore(0);
            sceneConfig = sceneService.GetSceneConfigFromSceneId(result.sceneId);
            extraRewardsPanel.SetupWithCoinsAndRewards(result.coinAmount, result.extraRewards, result.boosterType);

            // Badges first show the mastery from before this round; the count-up animates from
            // there.
            SetupBadgeFills(result.masteryBefore);
            newItemOnIslandAvailableNotification.SetActive(false);

            SetupLeaderboard(result.sceneId, result.highscores);
            // Both coroutines run side by side; the event popup does not wait for the count-up.
            StartCoroutine(CountUpScoreRoutine(result));
			SetupEventPanel(result.sceneId);
			StartCoroutine(ShowEventPopups(result.sceneId, result.eventData));

            EnableInterstitials();
        }

        private void EnableInterstitials()
        {
            // Marks the player as eligible each time results show, but requests an ad only when
            // the service says interstitials should be shown.
            interstitialsService.EligibleForInterstitial = true;
            if (interstitialsService.ShouldShowInterstitials())
            {
                interstitialsService.Request();
            }
        }

        private void SetupBadgeFills(int currentMastery)
        {
            // Reads one progress value per badge fill, so the returned array needs at least
            // badgeFills.Length entries.
            var badgesProgress = sceneMastery.GetBadgesProgress(sceneConfig, currentMastery);
            for (int i = 0; i < badgeFills.Length; i++)
            {
                badgeFills[i].FillAmount = badgesProgress[i];
            }
        }

        private void SetupBadgeFillsWithRelativeMastery(float relativeMastery)
        {
            for (int i = 0; i < badgeFills.Length; i++)
            {
                // Example: a relative mastery of 1.85 gives fills of 1, 0.85 and 0 for badges 0, 1
                // and 2.
                var fillAmount = Mathf.Clamp(relativeMastery - i, 0, 1);

                badgeFills[i].FillAmount = fillAmount;

                // Plays the effect only for a badge that was not full when the count-up started
                // and has just filled, and only for the first such badge in each count-up.
                if(!displayedFullBadgeAnimation && startFillStates[i] < 1 && fillAmount >= 1)
                {
                    PlayFullBadgeAnimation(i);
                    displayedFullBadgeAnimation = true;
                }
            }
        }

        private void PlayFullBadgeAnimation(int badgeIndex)
        {
            GameObject badgeAnimation = Instantiate(fullBadgeParticlesPrefab);
            // Passing false for worldPositionStays keeps the particle object's local transform
            // under the badge.
            badgeAnimation.transform.SetParent(badgeFills[badgeIndex].transform, false);
            
            // Punches the badge's parent rather than the fill itself, over 0.7 seconds with one
            // vibration.
            badgeFills[badgeIndex].transform.parent.DOPunchScale(new Vector3(1.2f, 1.2f, 1.2f), 0.7f, 1);
        }

        private IEnumerator CountUpScoreRoutine(HOSceneResult result)
        {
            float t = 0;
            startFillStates = sceneMastery.GetBadgesProgress(sceneConfig, result.masteryBefore);
            // Relative mastery is the sum of the per-badge fills, so its integer part counts the
            // full badges.
            var previousRelativeMastery = startFillStates.Sum();
            var finalRelativeMastery = sceneMastery.GetSumBadgesProgress(sceneConfig, result.masteryBefore + result.masteryScore);
            while (t < 1)
            {
                t += Time.deltaTime;
                // Mathf.Lerp clamps its factor, so mastery and score reach their final values at t
                // = 0.75 and hold there until the loop ends at t ≥ 1. Example: going from 1.4 to
                // 2.3 mastery, at t = 0.375 the fills show 1.85.
                var interpolatedMastery = Mathf.Lerp(previousRelativeMastery, finalRelativeMastery, t / 0.75f);
                SetupBadgeFillsWithRelativeMastery(interpolatedMastery);

                var interpolatedScore = Mathf.RoundToInt(Mathf.Lerp(0, result.score, t / 0.75f));
                DisplayScore(interpolatedScore);
                yield return null;
            }

            SetupBadgeFillsWithRelativeMastery(finalRelativeMastery);
            DisplayScore(result.score);
            // The double-mastery image appears only after the count-up, and only when the mastery
            // booster was used.
            if (result.boosterType == BoosterTokenType.MASTERY)
            {
                PlayBoosterTokenMultiplierAnimation();
            }
            
            // Without new island items the notification stays hidden, because SetupWithResults
            // turned it off.
            if (shopUnlockService.NewIsoItemAvailable)
            {
                SetupNotificationIcon();
            }
            else
            {
                newItemsIsoShopCategoryToOpen = null;
            }

            if (result.earnedNewBadge)
            {
                // A count of 5 badges plays the all-badges sound instead of the single-badge one.
                if(result.currentBadgesForScene == 5) 
                {
                    audioController.PlaySFX("ho_badgesall_acquired.mp3");
                }
                else
                {
                    audioController.PlaySFX("ho_badge_acquired.mp3");
                }
            }

            // Reset so that the next count-up can play the full-badge effect again.
            displayedFullBadgeAnimation = false;
            countUpFinishedSignal.Dispatch();
            Framerate.DeactivateModifier(GetInstanceID());
        }

        private void PlayBoosterTokenMultiplierAnimation()
        {
            doubleMasteryImage.gameObject.SetActive(true);
            doubleMasteryImage.gameObject.transform.DOPunchScale(Vector3.one, 0.7f, 2, 0.3f);
        }

        #region ShopCategoryNotification

        private void SetupNotificationIcon()
        {
            // Item ids are turned into strings to look up the shop categories they belong to.
            var idsAsString = shopUnlockService.newIds.Select(id => id.ToString());
            var shopCategories = isoItemManager.GetShopCategoriesFromItems(idsAsString).ToList();

            newItemsIsoShopCategoryToOpen = null;

            // exceptions: open island shop directly to "buildings" or "decorations" as category if those cateogires are new
            Sprite categorySprite = newItemNotificationImage.sprite;
            bool isNewBuilding = shopCategories.Contains("buildings");
            bool isNewDeco = shopCategories.Contains("decorations");

            // Only buildings and decorations trigger the notification; other new categories leave
            // it hidden and leave the category to open as null.
            if (isNewBuilding || isNewDeco)
            {
                // If both categories are new, the buildings sprite is used.
                if(isNewBuilding)
                {
                    categorySprite = newItemNotificationImageLibrary.FindSprite("buildings");
                }
                else if(isNewDeco)
                {
                    categorySprite = newItemNotificationImageLibrary.FindSprite("decorations");
                }

                newItemNotificationImage.SetSprite(categorySprite);
                newItemOnIslandAvailableNotification.SetActive(true);

                RectTransform notificationTransform =
                    newItemOnIslandAvailableNotification.GetComponent<RectTransform>();
                // Keeps the laid-out position as the tween target, drops the notification to y =
                // 0, then bounces it back up over 0.5 seconds.
                var target = notificationTransform.anchoredPosition;
                notificationTransform.anchoredPosition = notificationTransform.anchoredPosition.NewVectorWithY(0);
                notificationTransform.DOAnchorPos(target, 0.5f)
                    .SetEase(Ease.OutBounce);

                // The stored category is "any" whether buildings or decorations triggered the
                // notification.
                newItemsIsoShopCategoryToOpen = "any";
            }
        }

        #endregion

        private void DisplayScore(int score)
        {
            scoreLabel.text = localizationService.FormatNumber(score);
        }
		
        #region Leaderboard

        private void SetupLeaderboard(string sceneId, HOSceneHighscoreEntry[] highscores)
        {
            leaderboard.Init(sceneId, highscores, false);
        }
        #endregion


        #region Event Progress

        private void SetupEventPanel(string sceneId)
        {
            // The panel shows only while an event is active and that event covers the chapter of
            // this scene.
            if(eventService.HasActiveEvent && eventService.HasEventForChapter(SceneService.GetChapterNumber(sceneId)))
            {
                eventProgressPanel.Show();
            }
            else
            {
                eventProgressPanel.Hide();
            }
        }

        private IEnumerator ShowEventPopups(string sceneId, HOSceneEventData eventData)
        {
            // Does nothing without an active event or when no event items were found.
            if (eventService.HasActiveEvent && eventData != null && eventData.items.Count > 0)
            {
                var pointsEarnedThisRound = 0;
                var eventItemsFound = eventData.items;
                var eventConfig = eventService.ActiveEventConfig;

                foreach (var found in eventItemsFound)
                {
                    // Found items with no matching config type add no points. Example: 3 found of
                    // a type worth 10 points add 30.
                    var itemConfig = eventConfig.items.FirstOrDefault(i => i.type == found.Key);

                    if (itemConfig != null)
                    {
                        var amountFound = found.Value;
                        var pointsEarnedForItem = itemConfig.points * amountFound;
                        pointsEarnedThisRound += pointsEarnedForItem;
                    }
                }

                // The current points already include this round, so subtracting the round's points
                // gives the total before it.
                var pointsAfterThisRound = eventService.GetCurrentPoints();
                var pointsBeforeThisRound = pointsAfterThisRound - pointsEarnedThisRound;

                // We could have more than one milestone reach - it's just not very likely due to the number 
                // of points and effort of flipping - for now we notify of any (but here we notify only one)
                var milestone = eventConfig.milestones.FirstOrDefault(m => pointsBeforeThisRound < m.points);

                EventConfigMilestone completedMilestone = null;
                EventConfigMilestone nextMilestone = null;
                // The milestone counts as completed only when the after-round points reach the
                // first milestone, in list order, that was not reached before. Example: with
                // milestones 100 and 250, 80 points before and 120 after, 100 is completed and 250
                // becomes the next one.
                if (milestone != null && pointsAfterThisRound >= milestone.points)
                {
                    completedMilestone = milestone;
                    nextMilestone = eventConfig.milestones.FirstOrDefault(m => pointsAfterThisRound < m.points);
                }

                // A 1-based index of that milestone; when no milestone was found, IndexOf gives
                // -1, so the index is 0.
                var milestoneIndex = eventConfig.milestones.IndexOf(milestone) + 1;

                // Play tracking is sent for every round with event items, whether or not a
                // milestone was completed.
                TrackEventScenePlay(sceneId, eventData, milestoneIndex);

                if (completedMilestone != null)
                {
                    // Marks the event state finished once the maximum points are reached, before
                    // the popup shows.
                    if(eventService.HasReachedMaximumPointsForActiveEvent()) 
                    {
                        eventService.ActiveEventState.SetFinished();
                    }
                    // Starts loading the reward popup before the rewards and tracking are worked
                    // out, then waits for it below.
                    var rewardPopupRoutine = sceneManager.LoadSceneAndAwaitInitialization<HOSceneEventRewardUIRoot>(true, true);
                    var rewards = rewardService.GetEventConfigMilestoneRewards(completedMilestone);
                    // The next rewards are null when no later milestone is left.
                    var nextRewards = nextMilestone == null ? null : rewardService.GetEventConfigMilestoneRewards(nextMilestone);

                    TrackEventMilestoneCompletion(eventConfig.id, milestoneIndex, rewards);

                    yield return rewardPopupRoutine;
                    rewardPopupRoutine.ReturnValue.Show(rewards, nextRewards);
                    // The coroutine ends only when the popup is destroyed.
                    yield return rewardPopupRoutine.ReturnValue.onDestroyedSignal.Await();
                }
            }
        }

        #endregion

        #region Tracking

        private void TrackEventScenePlay(string sceneId, HOSceneEventData eventData, int milestoneIndex)
        {
            var parameters = new Dictionary<string, object>();
            parameters[TrackingParameters.EVENT_ID] = eventData.event_id;
            parameters[TrackingParameters.EVENT_MILESTONE] = milestoneIndex;
            foreach (var keyNamePair in eventData.items)
            {
                // Each found item type is added with its count under its own key.
                parameters[keyNamePair.Key] = keyNamePair.Value;
            }

            trackingService.TrackWithSceneId("events__", sceneId, parameters);
        }

        private void TrackEventMilestoneCompletion(string eventId, int milestone, Reward<Resource>[] rewards)
        {
            var parameters = new Dictionary<string, object>();
            parameters[TrackingParameters.EVENT_ID] = eventId;
            parameters[TrackingParameters.EVENT_MILESTONE] = milestone;

            for (var i = 0; i < rewards.Length; i++)
            {
                var resource = rewards[i].Item;
                // Reward keys are numbered from 1, so two rewards get the name and amount keys
                // with 1 and with 2 appended.
                parameters[TrackingParameters.EVENT_REWARD_NAME + (i + 1)] = resource.Name;
                parameters[TrackingParameters.EVENT_REWARD_AMOUNT + (i + 1)] = resource.Amount;
            }

            trackingService.Track("events_m__", parameters);
        }
        #endregion

        private void IslandButtonPressed()
        {
            LoadIsland();
        }

        private void LoadIsland()
        {
            // The shop category reaches the island through sessionService and is set before the
            // scenes load.
            if(newItemsIsoShopCategoryToOpen != null)
            {
                sessionService.openShopWithCategory = newItemsIsoShopCategoryToOpen;
            }
            sceneManager.LoadScene<LoaderSceneUIRoot>(false);
            sceneManager.LoadScene<IslandRoot>(true);
        }

        private void SceneBrowserButtonPressed()
        {
            LoadSceneBrowser();
        }

        private void LoadSceneBrowser()
        {
            sceneManager.LoadScene<SceneBrowserRoot>(false);
        }

        private void ReplaySceneButtonPressed()
        {
            // An energy offer comes first: its popup opens and no energy is spent.
            if(energyManager.EnergyPurposePackOffer != null)
            {
                sceneManager.LoadSceneAndAwaitInitialization<PurposePackUIRoot>(true, true)
                    .OnComplete += root => root.ReturnValue.Show(TrackingSource.FROM_HO_SCENE_SCORE_SCREEN);
                return;
            }

            // Without energy, the energy shop opens instead of the replay.
            if(!energyManager.HasEnergy)
            {
                sceneManager.LoadSceneAndAwaitInitialization<EnergyShopUIRoot>(true, true)
                    .OnComplete += root => root.ReturnValue.Show(TrackingSource.FROM_HO_SCENE_SCORE_SCREEN);
                return;
            }

            // One energy is deducted before the animation; the label text below depends on the
            // unlimited-energy flag.
            energyManager.ModifyEnergyBy(-1);
            StartCoroutine(ShowEnergyConsumptionThenTriggerReplay(boosterTokenService.HasUnlimitedEnergyRunning));
        }

        private IEnumerator ShowEnergyConsumptionThenTriggerReplay(bool unlimitedEnergyActive)
        {
            EventSystem eventSystem = EventSystem.current;
            // Input is blocked during the animation and enabled again before the replay signal is
            // dispatched.
            eventSystem.enabled = false;
            energyConsumptionLabel.text = localizationService.GetText("energy") + (!unlimitedEnergyActive ? "-1" : "-0");
            energyConsumptionLabel.gameObject.SetActive(true);
            // Moves the label 200 units up over one second.
            DOTween.To(() => energyConsumptionLabel.rectTransform.anchoredPosition,
                pos => energyConsumptionLabel.rectTransform.anchoredPosition = pos,
                energyConsumptionLabel.rectTransform.anchoredPosition.NewVectorWithYMovedBy(200), 1);

            // A copy of the HUD energy icon is reparented to the canvas, placed on the original
            // icon, and flown through the canvas centre to the replay button along a one-second
            // curved path.
            Transform flyingEnergy = Instantiate(resourcePanel.DefaultEnergyImage).transform;
            flyingEnergy.gameObject.SetActive(true);
            flyingEnergy.SetParent(canvas.transform, false);
            flyingEnergy.position = resourcePanel.DefaultEnergyImage.transform.position;
            Vector3[] pathPositions = {canvas.transform.position, replaySceneButton.transform.position};
            yield return flyingEnergy.DOPath(pathPositions, 1, PathType.CatmullRom)
                .SetEase(Ease.InOutSine).WaitForCompletion();
            Destroy(flyingEnergy.gameObject);
            // Hiding the panel also resets the energy label and the double-mastery image.
            SetVisible(false);
            eventSystem.enabled = true;
            replaySceneSignal.Dispatch();
        }

        #region IBackButtonListener

        protected override void OnEnable()
        {
            // Registered while the panel is enabled and removed in OnDisable, so the back button
            // acts only while the panel is shown.
            onBackButtonSignal.AddListener(HandleBackButton);
            
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            onBackButtonSignal.RemoveListener(HandleBackButton);
            
            base.OnDisable();
        }
        
        private void HandleBackButton()
        {
            // The back button behaves like the scene browser button.
            SceneBrowserButtonPressed();
        }

        #endregion
    }
}
