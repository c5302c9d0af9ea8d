/*
 * Runs the adventure scene. It loads the adventure UI and pause UI scenes after the base scenes,
 * finds the scene root object and builds one AdvSceneHelper for the scene, mini-scene and hint
 * controllers. It wires those controllers and the UI to each other through events and signals. The
 * tap-to-start press starts gameplay by dispatching one signal, which starts the UI, hint tracking
 * and the skip-button timer together. The skip button opens a confirm dialog. On completion the
 * scene records mastery, clues and high score, reports and tracks the finish, plays a cliffhanger
 * and then opens the scene browser on the next scene.
 */
using System.Collections;
using PearlsPeril.HOScene;
using PearlsPeril.GameState;
using PearlsPeril.Island.Inventory;
using PearlsPeril.Localization;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using PearlsPeril.SceneBrowser;
using UnityEngine;
using UnityEngine.Events;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.AdvScene
{
    /// <summary>
    /// Game root for the Adventure Scene.
    /// </summary>
    public class AdvSceneGameRoot : AGameSceneRoot
    {
        #region Fields

        [SerializeField] AdvMiniSceneController advMiniSceneController;
        [SerializeField] private AdvSceneHintController advSceneHintController;

        [Inject]
        public IRewardablesInventory rewardablesInventory;

        [Inject]
        public IPlayerPrefsService playerPrefsService;

        [Inject]
        public ILocalizationService ls;

        /// <summary>
        /// Dispatched when the player confirms the skip dialog; being public, it is the hook other
        /// code can listen on for a skip.
        /// </summary>
        public readonly PPSignal doSkipSceneSignal = new PPSignal();
        /// <summary>
        /// Each dispatch calls skipButton.Run; it fires on gameplay start, on every scene tap and
        /// when the skip dialog is cancelled.
        /// </summary>
        private readonly PPSignal restartSkipTimerSignal = new PPSignal();
        /// <summary>
        /// Raised by a click on the skip button and answered by opening the confirm dialog.
        /// </summary>
        private readonly PPSignal trySkipSceneSignal = new PPSignal();
        /// <summary>
        /// Dispatched from HandleTapToStartPressed; its listeners start the UI gameplay state, hint
        /// inactivity tracking and the skip timer.
        /// </summary>
        private readonly PPSignal startGameplaySignal = new PPSignal();

        #endregion

        #region Properties
        /// <summary>
        /// Built in InitContext from the scene root and shared with the scene, mini-scene and hint
        /// controllers, so all three query the same helper.
        /// </summary>
        private AdvSceneHelper Model { get; set; }
        /// <summary>
        /// A plain cast, so it throws InvalidCastException if the base controller is not an
        /// AdvSceneController.
        /// </summary>
        private AdvSceneController SceneController => (AdvSceneController)controller;
        private AdvSceneUIRoot advSceneUiRoot;
        #endregion


        protected override void Init()
        {
            // advSceneUiRoot must be resolved before SetupControllers, which subscribes to its
            // events and calls its members throughout.
            advSceneUiRoot = sceneManager.Get<AdvSceneUIRoot>();

            trySkipSceneSignal.AddListener(HandleTrySkipSceneSignal);

            SetupControllers();
        }

        private void HandleTrySkipSceneSignal()
        {
            // The dialog is filled from the callback, once its root is available.
            sceneManager.LoadScene<GenericConfirmDialogRoot>(true, (root) => {
                root.Show(GetSkipDialogParameters());
            }, true);
        }

        private GenericConfirmDialogRoot.Parameters GetSkipDialogParameters()
        {
            // Confirm dispatches the skip signal; cancel restarts the skip-button timer instead of
            // leaving it stopped.
            return new GenericConfirmDialogRoot.Parameters
            {
                actionConfirm = doSkipSceneSignal.Dispatch,
                actionCancel = restartSkipTimerSignal.Dispatch,
                textTitle = ls.GetText("ios.adventureskip.dialog"),
                textButtonCancel = ls.GetText("adventure_scene.skip.button.cancel"),
                textButtonConfirm = ls.GetText("adventure_scene.skip.button.skip"),
            };
        }

        private void SetupControllers()
        {
            // The hint cooldown is chosen per scene id.
            advSceneHintController.SetHintCooldownDuration(sceneIdToLoad);
            advSceneHintController.HintCooldownUpdated.AddListener(advSceneUiRoot.UpdateHintCooldown);
            advSceneHintController.showCloseMiniSceneHintSignal.AddListener(advSceneUiRoot.SpawnZoomedAreaCloseHint);
            advSceneHintController.updateHintDialogueSignal.AddListener(advSceneUiRoot.UpdateDialogue);
            advSceneUiRoot.OnZoomedAreaFrameChanged += advMiniSceneController.HandleMiniSceneFrameRectChanged;
            advSceneUiRoot.OnHideZoomedArea += SceneController.HideMiniScenes;
            // Both the hint controller and the scene controller receive every hint press, in the
            // order they subscribe here.
            advSceneUiRoot.HintPressed  += advSceneHintController.HandleHintButtonPressed;
            advSceneUiRoot.HintPressed += SceneController.HandleHintButtonPressed;
            advSceneUiRoot.completeItemDragEndSignal.AddListener(SceneController.HandleCompleteItemDragEnd);
            advSceneUiRoot.completeItemWasDraggedSignal.AddListener(SceneController.HandleCompleteItemWasDragged);

            advMiniSceneController.miniSceneShownSignal.AddListener(advSceneUiRoot.ShowZoomedAreaFrame);
            advMiniSceneController.miniSceneHiddenSignal.AddListener(advSceneUiRoot.HideZoomedAreaFrame);

            SceneController.OnFindableItemsChanged += advSceneUiRoot.UpdateSlots;
            SceneController.OnPartPickup += advSceneUiRoot.MovePartToSlot;
            SceneController.OnPartPickup += advSceneHintController.ResetInactivity;
            SceneController.OnCompleteItemDragFailed += advSceneUiRoot.MoveCompleteItemBackToSlot;
            // Every tap in the scene restarts the skip timer, so the timer counts from the
            // player's last tap.
            SceneController.sceneTappedSignal.AddListener(restartSkipTimerSignal.Dispatch);

            startGameplaySignal.AddListener(advSceneUiRoot.GameplayStarted);
            startGameplaySignal.AddListener(advSceneHintController.StartTracking);
            startGameplaySignal.AddListener(restartSkipTimerSignal.Dispatch);

            // These two lines close the skip loop: restarts run the button, and a click leads
            // through trySkipSceneSignal to the confirm dialog.
            restartSkipTimerSignal.AddListener(advSceneUiRoot.skipButton.Run);
            advSceneUiRoot.skipButton.clickedSignal.AddListener(trySkipSceneSignal.Dispatch);

            var pauseUI = sceneManager.Get<HOScenePauseUIRoot>();
            // The pause UI is wired with SceneBrowserRoot as the scene type it works with.
            this.SetupPauseUI<SceneBrowserRoot>(SceneController, advSceneUiRoot, pauseUI);
        }

        protected override IEnumerator LoadRequiredScenes()
        {
            // The base scenes come first, then the UI and pause UI, each awaited; SetupControllers
            // fetches both through sceneManager.Get.
            yield return base.LoadRequiredScenes();
            yield return sceneManager.LoadSceneAndAwaitInitialization<AdvSceneUIRoot>(true, true);
            yield return sceneManager.LoadSceneAndAwaitInitialization<HOScenePauseUIRoot>(true, true);
        }

        protected override void InitContext()
        {
            // GameObject.Find returns null when no object has this name, and the chained
            // GetComponent then throws a NullReferenceException.
            AssetBundleAdvScene scene = GameObject.Find("ADV_SCENE_ROOT").GetComponent<AssetBundleAdvScene>();
            Model = new AdvSceneHelper(scene);
            SceneController.SetupWithScene(sceneIdToLoad, Model);
            // Completion is routed to HandleSceneCompleted, which saves results, tracks the finish
            // and starts the cliffhanger.
            SceneController.sceneCompleteSignal.AddListenerOnce(HandleSceneCompleted);

            advMiniSceneController.Init(Model, SceneController.sceneCamera);
            advSceneHintController.Init(Model, GameSceneLocalization);

            StartCoroutine(StartSceneRoutine(sceneIdToLoad));
        }

        protected override void SaveAsRecentlyPlayedScene(string sceneId)
        {
            // Clears LastPlayedSceneId rather than storing sceneId, replacing the base behaviour
            // for adventure scenes.
            sceneService.LastPlayedSceneId = null;
        }

        protected override IEnumerator PlaySceneRoutine(string sceneIdToLoad)
        {
            // Reuses stored game data for this scene id, or adds new data when none exists yet.
            sceneGameData = sceneService.GetSceneGameDataFromSceneId(sceneIdToLoad) ?? sceneService.AddSceneGameData(sceneIdToLoad);
            sceneConfig = sceneService.GetSceneConfigFromSceneId(sceneIdToLoad);

            yield return StartCoroutine(LoadGameSceneRoutine(sceneIdToLoad));

            // The UI is prepared and the tap-to-start panel shown only after the scene has loaded;
            // gameplay itself begins in HandleTapToStartPressed.
            PrepareUiToGameStart(advSceneUiRoot);
            ShowTapToStartPanel();
        }

        protected override void HandleTapToStartPressed()
        {
            base.HandleTapToStartPressed();
            // The base handling runs first, then the gameplay-start signal.
            startGameplaySignal.Dispatch();
        }

        private void HandleSceneCompleted(bool skipped = false)
        {
            // Captured before mastery is set to 1 below; for example, mastery 0 gives true on a
            // first finish, while a replay with mastery 1 gives false.
            bool firstTimeCompleted = sceneGameData.mastery < 1;
            // Only the cliffhanger is requested here; the scene browser opens when its playback
            // completes, in HandleCliffhangerFinished.
            PlayCliffhanger();

            // Clues are raised to at least 1: 0 becomes 1, while 3 stays 3.
            sceneService.ChangeClueValueForScene(sceneGameData, Mathf.Max(1, sceneGameData.clues));
            sceneGameData.mastery = 1;
            sceneService.ChangeHighScoreForScene(sceneGameData.id, 1);

            // The finish is reported with fixed values of 1 and an empty resource list.
            backendService.HOSceneFinish(sceneIdToLoad, 1, 1, new System.Collections.Generic.List<Resource>());

            var trackingProperties = new System.Collections.Generic.Dictionary<string, object>();
            trackingProperties["sm"] = sceneGameData.mastery;
            trackingProperties[TrackingParameters.SCENE_IS_HEX_PUZZLE] = 1;
            trackingProperties[TrackingParameters.SCENE_BADGES_AFTER] = 0;
            trackingProperties[TrackingParameters.IS_REPLAY] = false;
            trackingProperties[TrackingParameters.CLUES_FOUND] = sceneGameData.clues;
            trackingProperties[TrackingParameters.SCENE_SKIPPED] = skipped ? 1 : 0;
            // The event carries the skipped flag as 1 or 0 and fixed values for hex puzzle, badges
            // and replay.
            trackingService.TrackWithSceneId("scene_end__", sceneIdToLoad, trackingProperties);

            // For this one scene id, reward "262" is granted on the first completion only, and its
            // popup is marked unseen in player prefs.
            if (sceneIdToLoad == "01-89-06")
            {
                if (firstTimeCompleted)
                {
                    rewardablesInventory.Add("262", true);
                    playerPrefsService.Save(data => data.playerData.rewardedIsoItemsPopupSeen["262"] = false);
                }
            }
        }

        private void PlayCliffhanger()
        {
            sceneManager.LoadScene<AdvSceneCliffhangerRoot>(false, (root) => {
                // The handler is subscribed before LoadCliffhangerAndPlay, so a completion signal
                // raised during playback is not missed.
                root.playbackCompleteSignal.AddListenerOnce(HandleCliffhangerFinished);
                root.LoadCliffhangerAndPlay(loaderResult, sceneIdToLoad);
            }, true);
        }
        private void HandleCliffhangerFinished()
        {
            // The thank-you screen is requested only when the last chapter is finished and this
            // scene is the last one.
            bool loadThankYou = sceneService.HasFinishedLastChapter &&
                                sceneIdToLoad == sceneService.LastSceneId;

            sceneManager.LoadScene<SceneBrowserRoot>(false, (root) => {
                // The browser focuses on the scene that follows this one.
                root.SceneIdToFocus = sceneService.GetNextSceneConfig(sceneIdToLoad).id;
                root.LoadThankYou = loadThankYou;
            }, true);
        }
    }
}
