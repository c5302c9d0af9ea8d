/*
 * Root of the tournament hidden-object scene. Awake raises a blocker that stays until Go runs.
 * Init then activates the root, reports the start to the tournament backend and initializes the
 * game root with the tournament and highscores. It also wires the game, hint and penalty
 * controllers and the UI together through signals and events. The wiring happens in
 * SetupControllers, so each Init call adds the listeners again.
 */
using MinMVC;
using PearlsPeril.GameScenes;
using PearlsPeril.HOScene;
using PearlsPeril.Backend;
using PearlsPeril.Tournament.Config;
using PearlsPeril.Tournament.Service;
using UnityEngine;
using UnityEngine.UI;
using PPAdapters = PearlsPeril.Shared.PPAdapters;

namespace PearlsPeril.Tournament.Game
{
    public class TournamentHOSceneRoot : ASceneRoot
    {
        [SerializeField]
        GameObject blocker;

        [Inject]
        public ITournamentBackendService backend;

        [Inject]
        public TournamentService tournament;

        public void Init(TournamentDefinition tournamentToPlay, HOSceneHighscoreEntry[] highscores, bool fromVideoAds)
        {
            // Activated first so that the enable callbacks and their breadcrumb run before the
            // game root is set up.
            gameObject.SetActive(true);

            // notifying backend game was started
            backend.TournamentHOSceneStart(tournamentToPlay.id.ToString(), fromVideoAds);
            
            // Initialize later, - after root is enabled
            var root = sceneManager.Get<TournamentHOSceneGameRoot>();
            root.Init(tournamentToPlay, highscores);
            SetupControllers(root);
        }

        protected override void Awake()
        {
            // Blocking before base.Awake keeps the blocker up for the whole base setup.
            EnableBlocker(true);
            base.Awake();
        }

        protected override void Go()
        {
            EnableBlocker(false);
        }

        private void SetupControllers(TournamentHOSceneGameRoot gameRoot)
        {
            // grabbing controller references
            var hoSceneController = gameRoot.GetComponent<TournamentHOSceneController>();
            var hoSceneUI = sceneManager.Get<TournamentHOSceneUIRoot>();
            var scoreUI = sceneManager.Get<HOSceneScoreUIRoot>();
            scoreUI.SetVisible(false);
            var pauseUI = sceneManager.Get<HOScenePauseUIRoot>();
            // Color is a struct, so it is copied, given alpha 0.75 and assigned back; setting
            // backgroundPanel.color.a directly would not compile.
            var tmp = pauseUI.backgroundPanel.color;
            tmp.a = 0.75f;
            pauseUI.backgroundPanel.color = tmp;
            gameRoot.SetupPauseUI<TournamentUIRoot>(hoSceneController, hoSceneUI, pauseUI);

            var hoSceneHintController = gameRoot.GetComponent<TournamentHOSceneHintController>();
            var penaltyScreenController = gameRoot.GetComponent<PenaltyScreenController>();
            penaltyScreenController.updatePenaltyScreenSignal.AddListener(hoSceneUI.uiView.UpdatePenaltyPanel);


            // wiring the UI to the controller and vice versa
            gameRoot.TapToStartPressedSignal.AddListener(hoSceneController.PlayScene);
            // Both listeners hang on the same tap signal: the controller's PlayScene runs first,
            // then the UI view's.
            gameRoot.TapToStartPressedSignal.AddListener(hoSceneUI.uiView.PlayScene);
            
            hoSceneController.OnScoreChanged += hoSceneUI.uiView.DisplayScore;
            hoSceneController.OnFindableItemsChanged += hoSceneUI.uiView.ObjectsToFindPanel.DisplayFindableObjects;
            // The found item itself is ignored; the UI only receives the controller's found
            // percentage.
            hoSceneController.foundItemSignal.AddListener(item => hoSceneUI.uiView.HandleItemFound(hoSceneController.PercentageOfFoundItems()));
            hoSceneController.OnBonusBarStateChange += hoSceneUI.uiView.UpdateBonusBarStatus;
            
            hoSceneController.timerTickSignal.AddListener(hoSceneUI.uiView.UpdateTimer);
            // gameOverSignal gets three listeners: the game root's handler, the UI's game-over
            // handler and one that hides the pause UI.
            hoSceneController.gameOverSignal.AddListener(gameRoot.HandleGameOverWithModel);
            
            // wiring the game over screen
            hoSceneController.gameOverSignal.AddListener(hoSceneUI.uiView.HandleGameOver);

            hoSceneController.gameOverSignal.AddListener((a, b) => pauseUI.Hide());
            
            // wiring the hint system to the hint ui
            hoSceneHintController.signalUpdateHintTimer.AddListener(hoSceneUI.uiView.UpdateHintCooldown);
            hoSceneHintController.signalShouldShowHintArrow.AddListener(hoSceneUI.uiView.ShowHintArrow);
            hoSceneHintController.signalShouldHideHintArrow.AddListener(hoSceneUI.uiView.HideHintArrow);
            // The hint cooldown depends on the scene id the game root loads.
            hoSceneHintController.SetHintCooldownDuration(gameRoot.sceneIdToLoad);
            
            // The debug flag makes the hint button find an item directly instead of going through
            // the hint controller.
            if(DebugScenesView.UseHintAsFind){
                hoSceneUI.uiView.HintPressed += hoSceneController.FindItem;
            } else {
                hoSceneUI.uiView.HintPressed += hoSceneHintController.HandleHintButtonPressed;
            }

            // zooming into the hint item on hint pressed
            hoSceneUI.uiView.HintPressed += hoSceneController.ResetZoom;
        }
        
        private void EnableBlocker(bool isEnabled) {
            blocker.SetActive(isEnabled);
        }
    }
}
