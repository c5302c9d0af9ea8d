/*
 * Wires a hidden-object scene together once its game, UI, score and pause scenes are available
 * from the scene manager. Go fetches the game and UI roots. SetupControllers then connects the
 * scene controller, hint controller and penalty controller to the UI view through events and
 * signals, and SetupPanels links the clue message panel. The class holds no state of its own; all
 * behaviour comes from the subscriptions made here.
 */
using Alsanor.Coroutines;
using PearlsPeril.Ads;
using PearlsPeril.GameScenes;
using PearlsPeril.Shared;
using PearlsPeril.GameState;
using PearlsPeril.SceneBrowser;

namespace PearlsPeril.HOScene
{
    public class HOSceneRoot : ASceneRoot
    {
        protected override void Go()
        {
            HOSceneGameRoot sceneGameRoot = sceneManager.Get<HOSceneGameRoot>();
            HOSceneUIRoot sceneUIRoot    = sceneManager.Get<HOSceneUIRoot>();

            HOSceneController hoSceneController = sceneGameRoot.GetComponent<HOSceneController>();

            SetupControllers(sceneGameRoot);
            SetupPanels(hoSceneController, sceneUIRoot.uiView);
        }

        private void SetupControllers(HOSceneGameRoot gameRoot)
        {
            var hoSceneController = gameRoot.GetComponent<HOSceneController>();
            var sceneUIRoot       = sceneManager.Get<HOSceneUIRoot>();
            var scoreSceneRoot      = sceneManager.Get<HOSceneScoreUIRoot>();
            scoreSceneRoot.replaySceneSignal.AddListener( gameRoot.HandleReplay);
            // The score screen starts hidden; its replay signal resets the game root here and the
            // hint timers and zoom through listeners added below.
            scoreSceneRoot.SetVisible(false);
            var hintController = gameRoot.GetComponent<HoSceneHintController>();
            var penaltyScreenController = gameRoot.GetComponent<PenaltyScreenController>();

            // Copied before play so the controller works with as many concurrent findable items as
            // the panel has slots.
            hoSceneController.numConcurrentFindableItems = sceneUIRoot.uiView.ObjectsToFindPanel.NumElements;

            // Plain C# events: these handlers stay attached as long as the controller lives, as
            // nothing here removes them.
            hoSceneController.OnScoreChanged += sceneUIRoot.uiView.DisplayScore;
            hoSceneController.OnFindableItemsChanged += sceneUIRoot.uiView.ObjectsToFindPanel.DisplayFindableObjects;
            hoSceneController.OnFindableClueChanged += sceneUIRoot.uiView.ObjectsToFindPanel.DisplayFindableClue;
            hoSceneController.OnBonusBarStateChange += sceneUIRoot.uiView.UpdateBonusBarStatus;
            hoSceneController.OnFoundExtraReward += sceneUIRoot.uiView.FlashExtraRewardChest;

            // Both listeners run on the same tap, so the controller and the UI view start playing
            // together.
            gameRoot.TapToStartPressedSignal.AddListener(hoSceneController.PlayScene);
            gameRoot.TapToStartPressedSignal.AddListener(sceneUIRoot.uiView.PlayScene);

            hoSceneController.gameOverSignal.AddListener(gameRoot.HandleGameOverWithModel);

            // listen to the event that the user starts "find clue" and pass this information to the controller
            sceneUIRoot.GetComponent<HOSceneUIView>().onStartLookingForClue.AddListenerOnce(hoSceneController.HandleStartLookingForClue);

            // when the user gets a new penalty, the penalty time (displayed on the UI panel) increases (by 1 minute)
            penaltyScreenController.updatePenaltyScreenSignal.AddListener(sceneUIRoot.uiView.UpdatePenaltyPanel);

            // when the remaining cooldown time for the hint button changes, update the UI
            hintController.signalUpdateHintTimer.AddListener(sceneUIRoot.uiView.UpdateHintCooldown);
            hintController.signalShouldShowHintArrow.AddListener(sceneUIRoot.uiView.ShowHintArrow);
            hintController.signalShouldHideHintArrow.AddListener(sceneUIRoot.uiView.HideHintArrow);
             
            // The cooldown length is chosen from the id of the scene being loaded.
            hintController.SetHintCooldownDuration(gameRoot.sceneIdToLoad);
            // Debug flags replace the hint button's normal action: UseHintAsFinish takes
            // precedence over UseHintAsFind, and only when both are off does the hint controller
            // handle the press.
            if (DebugScenesView.UseHintAsFinish)
            {
                sceneUIRoot.uiView.HintPressed += hoSceneController.AutoFinish;
            } else if (DebugScenesView.UseHintAsFind)
            {
                sceneUIRoot.uiView.HintPressed += hoSceneController.FindItem;
            } else
            {
                sceneUIRoot.uiView.HintPressed += hintController.HandleHintButtonPressed;
            }

            // Added after every branch, so any hint press also resets the zoom besides the chosen
            // action.
            sceneUIRoot.uiView.HintPressed += hoSceneController.ResetZoom;

            hoSceneController.gameOverSignal.AddListener(sceneUIRoot.HandleGameOver);
            scoreSceneRoot.replaySceneSignal.AddListener(hintController.ResetTimers);
            scoreSceneRoot.replaySceneSignal.AddListener(hoSceneController.ResetZoom);

            var pauseScene = sceneManager.Get<HOScenePauseUIRoot>();
            gameRoot.SetupPauseUI<SceneBrowserRoot>(hoSceneController, sceneUIRoot, pauseScene);
        }

        private void SetupPanels (HOSceneController hoSceneController, HOSceneUIView hoSceneUIView)
        {
            // Pressing the clue panel hides it, and each findClueSignal shows it again with the
            // dispatched clue name.
            hoSceneUIView.FindClueMessagePanelPressed += hoSceneUIView.HideFindClueMessagePanel;

            hoSceneController.findClueSignal.AddListener((string clueName) =>
            {
                hoSceneUIView.ShowFindClueMessagePanel(clueName);
            });
        }
    }
}
