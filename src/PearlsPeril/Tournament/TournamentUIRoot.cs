/*
 * Drives the tournament main screen. It fills in medal counts, the scene preview, a countdown,
 * round-reward plaques and a friends leaderboard from TournamentService. It starts a game round
 * either by paying a price when the player holds at least one ticket, or after a watched video ad.
 * Awake puts neutral values into the labels, then Start caches CurrentTournament and
 * tournamentData once, and the Initialize steps read those cached values. Update ticks the
 * countdown each frame once InitializeTimer has set secondsLeft. Both play paths end in
 * LoadTournamentHoScene, which hands the tournament and the highscores loaded so far to the game
 * scene.
 */
using DG.Tweening;
using PearlsPeril.Backend;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using PearlsPeril.SceneBrowser;
using PearlsPeril.Shared;
using PearlsPeril.Tournament.Config;
using PearlsPeril.Tournament.Game;
using PearlsPeril.Tournament.Service;
using PearlsPeril.Tournament.Shop;
using PearlsPeril.Tournament.Tutorial;
using PearlsPeril.Tracking;
using PearlsPeril.Tutorial;
using PearlsPeril.VideoAds;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.Tournament
{
    /// <summary>
    /// Also receives pointer-down events on its own object, which it uses to close the medal
    /// tooltip.
    /// </summary>
    public class TournamentUIRoot : ABaseSceneRoot, IPointerDownHandler
    {
        [SerializeField] private Button backToIslandButton;
        [SerializeField] private Button playSceneButton;
        [SerializeField] private Button watchAdButton;
        
        [SerializeField] private Image firstDotIndicator;
        [SerializeField] private Image secondDotIndicator;
        [SerializeField] private Image thirdDotIndicator;
        
        [SerializeField] private TMP_Text medalGoldLabel;
        [SerializeField] private TMP_Text medalSilverLabel;
        [SerializeField] private TMP_Text medalBronzeLabel;
        [SerializeField] private Button medalGoldButton;
        [SerializeField] private Button medalSilverButton;
        [SerializeField] private Button medalBronzeButton;
        [SerializeField] private GameObject medalTooltip;
        [SerializeField] private TMP_Text secondsLabel;
        [SerializeField] private TMP_Text minutesLabel;
        [SerializeField] private TMP_Text hoursLabel;
        [SerializeField] private TMP_Text daysLabel;
        
        [SerializeField] private Image scenePreviewImage;
        [SerializeField] private TMP_Text sceneNameLabel;
        [SerializeField] private GameObject milestonePrefab;
        [SerializeField] private GameObject milestonesContainer;
        [SerializeField] private HorizontalScrollRectSnap horizontalScrollSnap;

        [SerializeField] private TournamentLeaderboardPanel leaderboard;
        [SerializeField] private TournamentTutorial tournamentTutorial;
        [SerializeField] private Image defaultTicketImage;
        [SerializeField] private TMP_Text ticketConsumptionLabel;
        [SerializeField] private GameObject blockingPanel;

        [Inject] public TournamentService tournamentService;
        [Inject] public ILocalizationService localizationService;
        [Inject] public IResourceManager resourceManager;
        [Inject] public SceneBrowserLoader loader;
        [Inject] public TournamentLeaderboardService tournamentLeaderboardService;
        [Inject] public FacebookService facebookService;
        [Inject] public FriendsService friendsService;
        [Inject] public IPPTime ppTime;
        [Inject] public IVideoAdsService videoAdsService;
        [Inject] public IGameStateService gameStateService;
        [Inject] public ITournamentVideoAdsService tournamentVideoAdsService;
        [Inject] public IFeaturesService featuresService;

        private TournamentData tournamentData;
        /// <summary>
        /// -1 means not initialized yet: Update does nothing while the value is negative, and
        /// InitializeTimer replaces it with a value of zero or more.
        /// </summary>
        private double secondsLeft = -1;
 
        /// <summary>
        /// Handle of the pending auto-hide for the medal tooltip, kept so DeactivateTooltip can
        /// stop it early; null when none is running.
        /// </summary>
        private Coroutine hideMedalTooltipCoroutine;
        /// <summary>
        /// Null until InitializeLeaderboard finishes, and it stays null when there is no Facebook
        /// user data; LoadTournamentHoScene passes whatever it holds at that moment.
        /// </summary>
        private HOSceneHighscoreEntry[] highscores;
        /// <summary>
        /// Computed once in Start, and true only when the tournament_ads A/B test, the VIDEO_ADS
        /// feature and ShowIfBuyer all hold.
        /// </summary>
        private bool videoAdsEnabled;

        private TournamentDefinition CurrentTournament { get; set; }

        /// <summary>
        /// Exposes the tutorial panel so TournamentTutorialTrigger can activate it and step through
        /// it after this screen has loaded.
        /// </summary>
        public TournamentTutorial TournamentTutorial
        {
            get { return tournamentTutorial; }
        }

        /// <summary>
        /// Hides the preview (alpha 0), the tooltip and the ticket label, and zeroes every label
        /// before base.Awake, so the screen shows neutral values until Start fills in the real
        /// ones.
        /// </summary>
        protected override void Awake()
        {
            scenePreviewImage.SetAlpha(0f);
            
            secondsLabel.text = "00";
            minutesLabel.text = "00";
            hoursLabel.text = "00";
            daysLabel.text = "00";
            medalGoldLabel.text = "0";
            medalSilverLabel.text = "0";
            medalBronzeLabel.text = "0";
            sceneNameLabel.text = string.Empty;
            
            DeactivateTooltip();
            
            ticketConsumptionLabel.gameObject.SetActive(false);
            
            base.Awake();
        }

        private void Start ()
        {
            backToIslandButton.onClick.AddListener (HandleBackToIslandClick);
            playSceneButton.onClick.AddListener (HandlePlayButtonClick);
            watchAdButton.onClick.AddListener(HandlePlayVideoButtonCLick);
            medalGoldButton.onClick.AddListener (() =>
            {
                ShowMedalTooltip (medalGoldButton);
            });
            medalSilverButton.onClick.AddListener (() =>
            {
                ShowMedalTooltip (medalSilverButton);
            });
            medalBronzeButton.onClick.AddListener (() =>
            {
                ShowMedalTooltip (medalBronzeButton);
            });

            // Both values must be cached before the Initialize calls below, which read them.
            CurrentTournament = tournamentService.CurrentTournament; 
            tournamentData = tournamentService.TournamentData;

            videoAdsEnabled = gameStateService.GameData.ab_tests.HasTest("tournament_ads") && 
                              featuresService.IsFeatureEnabled(FeatureType.VIDEO_ADS) && 
                              tournamentVideoAdsService.ShowIfBuyer;
            
            UpdateVideoAdsButtonState();
            InitializeMedals ();
            InitializeScene();
            InitializeTimer();
            InitializeRoundRewards ();
            // Runs as a coroutine because the Facebook friends and highscore loads are awaited;
            // the rest of Start does not wait for it.
            StartCoroutine (InitializeLeaderboard ());
            ScheduleNotifications ();
        }
        
        

        private void InitializeMedals ()
        {
            // Indices 0, 1 and 2 of medals are read as gold, silver and bronze, so the array needs
            // at least three entries.
            medalGoldLabel.text = tournamentData.medals[0].ToString ();
            medalSilverLabel.text = tournamentData.medals[1].ToString ();
            medalBronzeLabel.text = tournamentData.medals[2].ToString ();
        }

        private void InitializeScene ()
        {
            // The name comes from the localization key scene.<scene_id>; the preview image loads
            // asynchronously and fades in later.
            sceneNameLabel.text = localizationService.GetText ($"scene.{CurrentTournament.scene_id}");
            StartCoroutine (LoadAndShowPreviewRoutine (CurrentTournament.scene_id));
        }

        /// <summary>
        /// Creates one plaque per round reward and scrolls the snap view to the plaque after the
        /// last reward the player has reached. Scroll indices run opposite to list order: with
        /// three rewards, length is 2 and the rewards get indices 2, 1 and 0. Reaching the first
        /// two rewards drops idx to 0, reaching none leaves it at 2, and reaching all three gives
        /// -1, which the clamp turns into 0.
        /// </summary>
        private void InitializeRoundRewards ()
        {
            var list = tournamentService.TournamentRoundReward;
            var length = list.Count - 1;
            var idx = length;

            foreach (var roundReward in list) {
                var go = Instantiate (milestonePrefab);
                // IndexOf gives the entry's list position (the first match if entries are equal),
                // reversed so that the first reward gets the highest index.
                var rewardIndex = length - list.IndexOf (roundReward);

                var plaque = go.GetComponent<TournamentRoundRewardUIPlaque>();
                Context.Inject(plaque);
                
                go.transform.SetParent (milestonesContainer.transform);
                // SetParent keeps the world scale by default, so the local scale is reset to make
                // the plaque keep its prefab size inside the container.
                go.transform.localScale = Vector3.one;
                plaque.Initialize (roundReward, tournamentData.rounds, rewardIndex);
                go.SetActive(true);

                if (tournamentData.rounds >= roundReward.round)
                {
                    // Only idx uses this decrement, because the plaque was already initialized
                    // with the undecremented index; idx ends up one index past the last reached
                    // reward.
                    idx = rewardIndex = rewardIndex - 1;
                    plaque.SetRewardCompletedState();
                }
            }

            idx = Mathf.Clamp(idx, 0, length);

            horizontalScrollSnap.Init (true);
            // Every finished snap recolors the three dots through UpdateIndicator.
            horizontalScrollSnap.SnapFinishedSignal.AddListener (UpdateIndicator);

            horizontalScrollSnap.Snap (idx, true);
        }

        private void ScheduleNotifications ()
        {
            tournamentService.ScheduleTournamentEndNotification (CurrentTournament);
        }

        /// <summary>
        /// Highlights one of three dots for the snapped index: index 2 (the first reward) lights
        /// the first dot and index 0 lights the third. Any other index leaves the colors unchanged.
        /// </summary>
        private void UpdateIndicator (int index)
        {
            var primary = new Color32 (53, 3, 3, 255);
            var secondary = new Color32 (171, 145, 100, 255);

            switch (index)
            {
                case 2:
                    firstDotIndicator.color = primary;
                    secondDotIndicator.color = secondary;
                    thirdDotIndicator.color = secondary;
                    break;
                    
                case 1:
                    firstDotIndicator.color = secondary;
                    secondDotIndicator.color = primary;
                    thirdDotIndicator.color = secondary;
                    break;
                    
                case 0:
                    firstDotIndicator.color = secondary;
                    secondDotIndicator.color = secondary;
                    thirdDotIndicator.color = primary;
                    break;
            }
        }
        
        /// <summary>
        /// Converts the time until EndTime into seconds, clamped at 0 so an ended tournament shows
        /// 00 everywhere; Update counts down from there.
        /// </summary>
        private void InitializeTimer() {
            var currentTournament = CurrentTournament;
            var endTime = currentTournament.EndTime;
            var now = ppTime.UtcNow;
            
            secondsLeft = Math.Max (0, (endTime - now).TotalSeconds);
        }
        
        private IEnumerator InitializeLeaderboard ()
        {
            // Without Facebook user data both loads are skipped, and the leaderboard is
            // initialized with a null highscores array.
            if (facebookService.HasUserData)
            {
                var fbCo = friendsService.GetFacebookFriends (true);
                // Yielding the coroutine object waits for it to finish, so ReturnValue is read
                // only afterwards.
                yield return fbCo;

                var friends = fbCo.ReturnValue;
                var highscoreCo = tournamentLeaderboardService.LoadFacebookFriendsTournamentHighscores (CurrentTournament, friends);
                yield return highscoreCo;
                
                highscores = highscoreCo.ReturnValue.highscores;
            }
            leaderboard.Init (CurrentTournament.id.ToString (), highscores, true);
        }

        /// <summary>
        /// Counts down using frame time instead of re-reading the clock, and rewrites all four
        /// labels every frame.
        /// </summary>
        private void Update() {
            if (secondsLeft < 0) {
                return;
            }

            secondsLeft = Math.Max (0, secondsLeft - Time.deltaTime);
            
            // 3602 -> Time = 1h 0min 2sec
            var time_n = (int)Math.Round (secondsLeft);
            // Another example: 90061 gives 1 day, 1 hour, 1 minute and 1 second. Days are not
            // capped, so 100 or more days show three digits.
            var days = (time_n / 86400);
            var hours = time_n % 86400 / 3600;
            var mins = time_n % 86400 % 3600 / 60;
            var secs = time_n % 86400 % 3600 % 60;
            
            daysLabel.text = days.ToString ().PadLeft (2, '0');
            hoursLabel.text = hours.ToString ().PadLeft (2, '0');
            minutesLabel.text = mins.ToString ().PadLeft (2, '0');
            secondsLabel.text = secs.ToString ().PadLeft (2, '0');
        }

        /// <summary>
        /// Finds plaques whose reward round equals the player's rounds exactly, scrolls to each
        /// one, plays its completion animation and claims its reward through the service. When such
        /// a plaque raises SnapToReward, the view snaps one index further (floored at 0), which is
        /// the next reward. Plaques below the current round do not match here;
        /// InitializeRoundRewards has already marked them complete.
        /// </summary>
        public void ShowRoundRewardAnimationIfNecessary ()
        {
            var plaques = milestonesContainer.GetComponentsInChildren<TournamentRoundRewardUIPlaque>();
            
            foreach (TournamentRoundRewardUIPlaque plaque in plaques)
            {
                if (tournamentData.rounds == plaque.Reward.round)
                {
                    horizontalScrollSnap.Snap (plaque.RewardIndex, true);
                    
                    plaque.SnapToReward.AddListener((index) => {
                        var newIndex = Math.Max(index = index - 1, 0);
                        
                        horizontalScrollSnap.Snap(newIndex, true);
                    });
                    
                    plaque.ShowRewardCompleted();
                    tournamentService.ClaimTournamentRoundReward (plaque.Reward);
                }
            }
        }

        /// <summary>
        /// Unloads the scene browser loader when this root is destroyed; the check skips the call
        /// when loader was never set.
        /// </summary>
        protected override void OnDestroy ()
        {
            if (loader != null)
            {
                loader.Unload ();
            }

            base.OnDestroy ();
        }

        /// <summary>
        /// Loads the thumbnail and fades the preview from the alpha 0 set in Awake up to 1 over 0.2
        /// seconds. On a load error the exception is dispatched and the routine never resumes, so
        /// the preview stays invisible.
        /// </summary>
        IEnumerator LoadAndShowPreviewRoutine (string sceneId)
        {
            var wooSprite = loader.LoadSceneThumbnail (sceneId);
            yield return wooSprite;

            if (wooSprite.HasError)
            {
                yield return wooSprite.DispatchExceptionAndYieldForever (Alsanor.Lambda.Control.Concurrent.Async.DispatchException);
            }

            scenePreviewImage.SetSprite (wooSprite.ReturnValue);
            scenePreviewImage.DOFade (1f, 0.2f);
        }

        private void HandleBackToIslandClick ()
        {
            tournamentService.ClosedTournamentUI ();
            // The loader scene is loaded before the island so that it covers the transition. The island is loaded anew:
            // one still open under this screen (after the results or the tutorial) goes with the loader's load.
            sceneManager.LoadScene<LoaderSceneUIRoot>(false, null, true);
            sceneManager.LoadScene<IslandRoot>(true, null, false);
        }

        private void HandlePlayButtonClick ()
        {
            // The lambda defers the scene load until the flying ticket icon has reached the play
            // button.
            TryDeductTicketThenPlay (() => { LoadTournamentHoScene(); });
        }

        /// <summary>
        /// With fewer than one ticket it opens the ticket shop and does nothing else. Otherwise it
        /// pays first, then blocks input and starts both animations, and completeHandler runs when
        /// the icon's 1-second path ends. Nothing here hides the blocking panel again, so input
        /// stays blocked while the game scene loads.
        /// </summary>
        private void TryDeductTicketThenPlay (TweenCallback completeHandler)
        {
            if (resourceManager.Tickets < 1)
            {
                sceneManager.LoadScene<TicketShopUIRoot>(true, null, true);
            }
            else
            {
                // The animations start right after Pay returns; its outcome is not checked here.
                resourceManager.Pay(new Price(new Resource[] { Resource.Material(25, 1) }), null, TrackingSource.FROM_TOURNAMENT_MAIN, null);

                BlockInteraction();
                AnimateTicketConsumptionLabel();
                AnimateFlyingTicketIcon(() =>
                {
                    completeHandler();
                });
            }
        }

        private void BlockInteraction(bool block = true)
        {
            blockingPanel.SetActive(block);
        }

        /// <summary>
        /// Clones the ticket image under the blocking panel, places the clone over the original,
        /// then moves it over 1 second along a Catmull-Rom path through the panel's position to the
        /// play button.
        /// </summary>
        private void AnimateFlyingTicketIcon(TweenCallback completeHandler)
        {
            var ticketIcon = Instantiate(defaultTicketImage);
            ticketIcon.gameObject.SetActive(true);
            // Parented with worldPositionStays false, then positioned explicitly so the clone
            // starts exactly over the source image.
            ticketIcon.transform.SetParent(blockingPanel.transform, false);
            ticketIcon.transform.position = defaultTicketImage.transform.position;
            var path = new Vector3[] { blockingPanel.transform.position, playSceneButton.transform.position};
            
            ticketIcon.transform.DOPath(path, 1f, PathType.CatmullRom, PathMode.Full3D).SetEase(Ease.InOutSine).OnComplete(completeHandler);
        }

        /// <summary>
        /// Shows the localized token name followed by -1, raises the label 200 units over 1 second
        /// and then hides it. The end position is computed once, when the tween starts.
        /// </summary>
        private void AnimateTicketConsumptionLabel()
        {
            ticketConsumptionLabel.text = this.localizationService.GetText("tournament.tokenname") + "-1";
            ticketConsumptionLabel.gameObject.SetActive(true);
            DOTween.To(()=> ticketConsumptionLabel.rectTransform.anchoredPosition, pos => ticketConsumptionLabel.rectTransform.anchoredPosition = pos, ticketConsumptionLabel.rectTransform.anchoredPosition.NewVectorWithYMovedBy(200), 1f).OnComplete(() =>
            {
                ticketConsumptionLabel.gameObject.SetActive(false);
            });
        }

        /// <summary>
        /// Places the shared tooltip 50 units below the pressed medal button and schedules it to
        /// hide after 3 seconds.
        /// </summary>
        private void ShowMedalTooltip (Button target)
        {
            medalTooltip.transform.position = target.transform.position.NewVectorWithYMovedBy (-50);
            medalTooltip.SetActive(true);
            hideMedalTooltipCoroutine = StartCoroutine(HideTooltipAfterDelay (3));
        }

        /// <summary>
        /// A press with no rawPointerPress object closes the tooltip at once; presses that hit an
        /// object leave it to the timer.
        /// </summary>
        public void OnPointerDown(PointerEventData eventData) {
            var pressed = eventData.rawPointerPress;

            if (pressed == null)
            {
                DeactivateTooltip ();
            }
        }

        /// <summary>
        /// Clears the handle before calling DeactivateTooltip, so that method does not call
        /// StopCoroutine on this running routine.
        /// </summary>
        private IEnumerator HideTooltipAfterDelay (int seconds = 3)
        {
            yield return new WaitForSeconds (seconds);
            hideMedalTooltipCoroutine = null;
            DeactivateTooltip ();
        }

        /// <summary>
        /// Stops any pending auto-hide first, so an older timer cannot hide a tooltip shown later.
        /// </summary>
        private void DeactivateTooltip ()
        {
            if (hideMedalTooltipCoroutine != null)
            {
                StopCoroutine(hideMedalTooltipCoroutine);
                hideMedalTooltipCoroutine = null;
            }
            medalTooltip.SetActive(false);
        }

        /// <summary>
        /// With an ad available, input stays blocked until OnVideoCallback runs; otherwise the
        /// button state is refreshed, which makes the button non-interactable.
        /// </summary>
        private void HandlePlayVideoButtonCLick()
        {
            //Consume video ads
            if (tournamentVideoAdsService.HasAvailableAd)
            {
                BlockInteraction(true);
                videoAdsService.ShowVideoAd(TrackingSource.ADS_FROM_TOURNAMENT, OnVideoCallback);
            }
            else
            {
                UpdateVideoAdsButtonState();
            }
        }

        /// <summary>
        /// Success marks the ad as watched and loads the game scene with fromVideoAds true, without
        /// any ticket payment. Unavailable and Error open the video-ads UI and show its error panel
        /// once it has initialized. Cancelled and unknown results only unblock input.
        /// </summary>
        private void OnVideoCallback(VideoAdResult result)
        {
            switch (result)
            {
                case VideoAdResult.Success:
                    tournamentVideoAdsService.VideoAdWatchComplete();
                    LoadTournamentHoScene(true);
                    return;
                case VideoAdResult.Unavailable:
                case VideoAdResult.Error:
                    sceneManager.LoadSceneAndAwaitInitialization<VideoAdsUIRoot>(true, true).OnComplete += (r) => { r.ReturnValue.ShowErrorPanel(); };
                    break;
                case VideoAdResult.Cancelled:
                default:
                    break;
            }

            // Runs for every result except success, where the game scene load keeps the screen blocked.
            BlockInteraction(false);
        }

        /// <summary>
        /// Loads the game scene and, once it has initialized, passes it the tournament, the current
        /// highscores (possibly null) and whether the round came from a video ad.
        /// </summary>
        private void LoadTournamentHoScene(bool fromVideoAds = false)
        {
            sceneManager.LoadSceneAndAwaitInitialization<TournamentHOSceneGameRoot> (false, true).OnComplete += (rootWoo) => {
                rootWoo.ReturnValue.SetupTournamentData(CurrentTournament, highscores, fromVideoAds);
            };
        }

        /// <summary>
        /// Hides the button entirely when video ads are off for this player; otherwise the button
        /// is shown and is clickable only while an ad is available.
        /// </summary>
        private void UpdateVideoAdsButtonState () {
            watchAdButton.gameObject.SetActive (videoAdsEnabled);
            if (!videoAdsEnabled) {
                return;
            }

            watchAdButton.interactable = tournamentVideoAdsService.HasAvailableAd;
        }
    }
}
