using System.Collections;
using PearlsPeril.Backend;
using PearlsPeril.Config;
using PearlsPeril.GameScenes;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.HOScene;
using PearlsPeril.Shared;
using PearlsPeril.Tournament.Config;
using PearlsPeril.Tournament.Service;
using PearlsPeril.Tracking;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UnityFramework;

namespace PearlsPeril.Tournament.Game
{
    /// <summary>
    /// Scene root for a tournament round. The caller first passes in the tournament, the player's
    /// highscores and the ad-origin flag through SetupTournamentData. LoadRequiredScenes loads four
    /// UI scenes, and Init fetches them and wires the controller, hint and penalty signals into the
    /// tournament UI view. InitContext prepares the hidden-object scene and model. PlaySceneRoutine
    /// loads the scene, shows the tap-to-start popup and reports the start to the backend. On game
    /// over the root reports the result, updates local tournament data and tracking, and shows the
    /// end-score screen. It then returns to the tournament UI.
    /// </summary>
    public class TournamentHOSceneGameRoot : AGameSceneRoot
    {
        [Inject] public IConfigService configService;
        [Inject] public TournamentService tournamentService;
        [Inject] public IGameStateService gameState;
        [Inject] public TournamentHOSceneModel tournamentSceneModel;
        [Inject] public ITournamentBackendService tournamentBackendService;
        [Inject] public TournamentLeaderboardService tournamentLeaderboardService;


        [SerializeField] private PenaltyScreenController penaltyScreenController;

        [SerializeField] private HoSceneHintController hoSceneHintController;

        [SerializeField] private TextAsset scenesGeneralConfigAsset;

        private ScenesGeneralConfig scenesGeneralConfig;

        private bool originFromVideoAds = false;
        private TournamentDefinition CurrentTournament { get; set; }
        private TournamentHOSceneUIRoot tournamentHoSceneUiRoot;
        private HOSceneScoreUIRoot hoSceneScoreUiRoot;
        private HOScenePauseUIRoot hoScenePauseUiRoot;
        private HOSceneEndScoreUIRoot hoSceneEndScoreUiRoot;
        private readonly PPSignal<AssetBundleHOItem> foundItemSignal = new PPSignal<AssetBundleHOItem>();

        private TournamentHOSceneController SceneController
        {
            // Casts the base controller field; a controller of another type throws
            // InvalidCastException.
            get { return (TournamentHOSceneController) controller; }
        }

        protected override void Init()
        {
            // These Get calls rely on LoadRequiredScenes having loaded the matching UI scenes.
            tournamentHoSceneUiRoot = sceneManager.Get<TournamentHOSceneUIRoot>();
            hoSceneScoreUiRoot = sceneManager.Get<HOSceneScoreUIRoot>();
            hoScenePauseUiRoot = sceneManager.Get<HOScenePauseUIRoot>();
            hoSceneEndScoreUiRoot = sceneManager.Get<HOSceneEndScoreUIRoot>();
            SetupControllers();
        }

        private void SetupControllers()
        {
            hoSceneScoreUiRoot.SetVisible(false);

            // Color is a struct, so it is copied, changed to 0.75 alpha and written back to take
            // effect.
            var color = hoScenePauseUiRoot.backgroundPanel.color;
            color.a = .75f;
            hoScenePauseUiRoot.backgroundPanel.color = color;
            SetupPauseUI<TournamentUIRoot>(SceneController, tournamentHoSceneUiRoot, hoScenePauseUiRoot);

            penaltyScreenController.updatePenaltyScreenSignal.AddListener(tournamentHoSceneUiRoot.uiView.UpdatePenaltyPanel);

            // One tap-to-start press starts both the controller and the view.
            tapToStartPressedSignal.AddListener(SceneController.PlayScene);
            tapToStartPressedSignal.AddListener(tournamentHoSceneUiRoot.uiView.PlayScene);
            SceneController.OnScoreChanged += tournamentHoSceneUiRoot.uiView.DisplayScore;
            SceneController.OnFindableItemsChanged += tournamentHoSceneUiRoot.uiView.ObjectsToFindPanel.DisplayFindableObjects;
            // The found item itself is ignored; the view only receives the share of items found so
            // far.
            SceneController.foundItemSignal.AddListener(item => { tournamentHoSceneUiRoot.uiView.HandleItemFound(SceneController.PercentageOfFoundItems()); });
            SceneController.OnBonusBarStateChange += tournamentHoSceneUiRoot.uiView.UpdateBonusBarStatus;
            SceneController.timerTickSignal.AddListener(tournamentHoSceneUiRoot.uiView.UpdateTimer);
            // Game over has three listeners: the root's own result handling, the view's game-over
            // display, and hiding the pause UI.
            SceneController.gameOverSignal.AddListener(HandleGameOverWithModel);
            SceneController.gameOverSignal.AddListener(tournamentHoSceneUiRoot.uiView.HandleGameOver);
            SceneController.gameOverSignal.AddListener((a, b) => { hoScenePauseUiRoot.Hide(); });
			
			hoSceneHintController.ShouldShowHintArrowSignal.AddListener(tournamentHoSceneUiRoot.uiView.ObjectsToFindPanel.HintButton.ShowArrow);
    		hoSceneHintController.ShouldHideHintArrowSignal.AddListener(tournamentHoSceneUiRoot.uiView.ObjectsToFindPanel.HintButton.HideArrow);
    		hoSceneHintController.HintCooldownUpdated.AddListener(tournamentHoSceneUiRoot.uiView.UpdateHintCooldown);
            
            // Uses the scene id set by SetupTournamentData.
            hoSceneHintController.SetHintCooldownDuration(sceneIdToLoad);

            // With this debug flag the hint button finds an item directly instead of showing a
            // hint.
            if (DebugScenesView.UseHintAsFind)
            {
    			tournamentHoSceneUiRoot.uiView.HintPressed += SceneController.FindItem;
            }
            else
            {
                tournamentHoSceneUiRoot.uiView.HintPressed += hoSceneHintController.HandleHintButtonPressed;
            }
			
			// Zoom is reset on every hint press in both modes.
			tournamentHoSceneUiRoot.uiView.HintPressed += SceneController.ResetZoom;
        }

        protected override IEnumerator LoadRequiredScenes()
        {
            yield return base.LoadRequiredScenes();
            // Each UI scene is loaded and initialized in turn before the next starts.
            yield return sceneManager.LoadSceneAndAwaitInitialization<TournamentHOSceneUIRoot>(true, true);
            yield return sceneManager.LoadSceneAndAwaitInitialization<HOScenePauseUIRoot>(true, true);
            yield return sceneManager.LoadSceneAndAwaitInitialization<HOSceneScoreUIRoot>(true, true);
            yield return sceneManager.LoadSceneAndAwaitInitialization<HOSceneEndScoreUIRoot>(true, true);
        }

        protected override void InitContext()
        {
            // Expects an object named exactly "HO_SCENE_ROOT" with an AssetBundleHOScene component
            // in the loaded scene.
            var sceneRoot = GameObject.Find("HO_SCENE_ROOT").GetComponent<AssetBundleHOScene>();
            // Item names are localized before the model is built from this scene.
            LocalizeItemNames(sceneRoot);
            scenesGeneralConfig = PearlsPeril.Shared.PPAdapters.Json.ToObject<ScenesGeneralConfig>(scenesGeneralConfigAsset.text);
            InitModel(sceneRoot);
            hoSceneHintController.Init(tournamentSceneModel);

            // Forwards the controller's found-item signal to this root's own signal; OnDestroy
            // removes this link.
            SceneController.foundItemSignal.AddListener(foundItemSignal.Dispatch);
            // The model is handed to the controller before the controller is set up with the
            // scene.
            SceneController.SetSceneModel(tournamentSceneModel);
            SceneController.SetupWithAssetBundleHOScene(sceneRoot, sceneIdToLoad);
        }

        public void SetupTournamentData(TournamentDefinition tournamentToPlay, HOSceneHighscoreEntry[] playerHighscores, bool fromVideoAds)
        {
            CurrentTournament = tournamentToPlay;
            // The scene to play comes from the tournament definition, so this must run before
            // PlaySceneRoutine and InitContext use CurrentTournament.
            sceneIdToLoad = CurrentTournament.scene_id;
            highscores = playerHighscores;
            originFromVideoAds = fromVideoAds;
        }

        protected override IEnumerator PlaySceneRoutine(string sceneIdToLoad)
        {
            // A fresh SceneGameData is created for every play of the scene.
            sceneGameData = new SceneGameData {id = sceneIdToLoad};
            sceneConfig = sceneService.GetSceneConfigFromSceneId(sceneIdToLoad);
			
            yield return StartCoroutine(LoadGameSceneRoutine(sceneIdToLoad));
            PrepareUiToGameStart(tournamentHoSceneUiRoot);
            ShowTapToStartPanel();
            // The tournament id goes to the backend as a string, e.g. 42 becomes "42".
            tournamentBackendService.TournamentHOSceneStart(CurrentTournament.id.ToString(), originFromVideoAds);
        }

        protected override void ShowTapToStartPanel()
        {
            sceneManager.Get<TapToStartPopupRoot>().Show(sceneIdToLoad, true,HOSceneType.Tournament);
        }

        protected override IEnumerator StartSceneRoutine(string sceneIdToLoad, bool isReplay = false)
        {
            // Nothing runs here; the round starts through the tap-to-start signal wired in
            // SetupControllers.
            yield break;
        }

        void LocalizeItemNames(AssetBundleHOScene scene)
        {
            foreach (var item in scene.items)
            {
                item.itemName = GameSceneLocalization.items.Localize(item.itemName);
            }
        }

        void InitModel(AssetBundleHOScene scene)
        {
            // The number of slots in the objects-to-find panel.
            var numberFoundObjects = tournamentHoSceneUiRoot.uiView.ObjectsToFindPanel.NumElements;
            var scoringConfig = configService.Get<ScoringConfig>();
            var numberOfScenesPlayed = gameState.GameData.scenes.Count;
            const float comboBonus = 1;
            
            // Tournament-specific data is passed to the model before the general Init call.
            tournamentSceneModel.InitTournament(
                tournamentService.TournamentDifficultyPattern, 
                tournamentService.TournamentScoringConfig, 
                CurrentTournament
            );
            
            tournamentSceneModel.Init(
                scene, 
                numberFoundObjects,
                sceneGameData, 
                sceneConfig, 
                scenesGeneralConfig, 
                scoringConfig, 
                numberOfScenesPlayed,
                comboBonus,
                null
            );
        }


        /// <summary>
        /// Empty override, so tournament scenes are not saved as recently played.
        /// </summary>
        protected override void SaveAsRecentlyPlayedScene(string sceneId)
        {
        }

        private void HandleGameOverWithModel(TournamentHOSceneModel model, bool allItemsFound)
        {
            var gameScore = model.TotalScore;
            // The stored highscore is read before it may be overwritten below, so the result
            // carries the previous best.
            var tournamentSceneHighscore = tournamentService.TournamentData.hscore;
            var tournamentSceneHighscoreId = model.tournamentId.ToString();

            // Sending HOSceneFinished request earlier so the local highscore won't be overwritten by the leaderboard service 
            tournamentBackendService.TournamentHOSceneFinish(tournamentSceneHighscoreId, gameScore);
            
            // Local tournament data is only replaced when the model reports a new highscore.
            if (model.IsHighScore)
            {
                tournamentService.TournamentData.id = model.tournamentId;
                tournamentService.TournamentData.hscore = gameScore;
            }

            // The round counter rises on every finished round, whether it was won or lost on time.
            tournamentService.IncrementTournamentRoundsLocally();
            
            trackingService.TrackTournamentSceneEnd(model, tournamentService.TournamentData);

            var result = new HOSceneResult(
                tournamentSceneHighscoreId,
                gameScore,
                0,
                0,
                0,
                null,
                0,
                false,
                highscores,
                    tournamentSceneHighscore, 
                null,
                null
            );

            // The end screen runs as a coroutine, so this handler returns straight away.
            StartCoroutine(HandleGameFinished(model, result));
        }

        IEnumerator HandleGameFinished(TournamentHOSceneModel model, HOSceneResult result)
        {
            // WaitForSeconds uses scaled time, so a timeScale of 0 holds the end screen back.
            yield return new WaitForSeconds(2);
            ((Component) tournamentHoSceneUiRoot.uiView).gameObject.SetActive(false);
            hoSceneEndScoreUiRoot.LeaderboardService = tournamentLeaderboardService;
            hoSceneEndScoreUiRoot.Show(model as HOSceneModel, result);

            // Polls once per frame until the end-score screen is no longer active and enabled.
            while (hoSceneEndScoreUiRoot.isActiveAndEnabled)
            {
                yield return null;
            }

            // The game scene is hidden first, then the tournament UI loads. When loading
            // completes, the UI is asked to play a round-reward animation if one is due.
            controller.ShowGameScene(false);
			sceneManager.LoadSceneAndAwaitInitialization<TournamentUIRoot>(false, true).
                OnComplete += root => {
                 root.ReturnValue.ShowRoundRewardAnimationIfNecessary();
            };
        }

        protected override void OnDestroy()
        {
            // Unity's bool check skips the cleanup when the controller has already been destroyed.
            if (SceneController)
            {
                SceneController.foundItemSignal.RemoveListener(foundItemSignal.Dispatch);
            }
            base.OnDestroy();
        }
    }
}
