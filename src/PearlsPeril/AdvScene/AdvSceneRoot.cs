/*
 * Sets up the adventure scene by linking the game root's controllers to the UI root through
 * signals and events, and runs the skip flow. Go hooks the skip request first, then InitContext
 * does all the wiring. A skip-button click raises TrySkipSceneSignal, which opens a confirm
 * dialog. Cancelling restarts the skip timer and confirming raises DoSkipSceneSignal. Starting
 * gameplay or tapping the scene also restarts the timer.
 */
using I18n.Text;
using Localization;
using MinMVC;
using PearlPeril;
using Plugins.PearlPeril.StarterScene;
using PearlsPeril.HOScene;
using PearlsPeril.Localization;
using PearlsPeril.SceneBrowser;
using PearlsPeril.Shared;
using System;
using UnityEngine;
using UnityEngine.Events;
using Alsanor.Debugging;
using Alsanor.Json;
using Alsanor.Signals;
using Alsanor.Tracking;
using Alsanor.UserManagement;
using Uri = System.Uri;

namespace PearlsPeril.AdvScene {
public class AdvSceneRoot : ASceneRoot {

	[Inject]
	public LocalizationService ls;

	/// <summary>
	/// RestartSkipTimerSignal is the single point that reruns the skip button; several sources
	/// dispatch it instead of calling the button directly.
	/// </summary>
	public readonly Signal RestartSkipTimerSignal = new Signal();
	public readonly Signal TrySkipSceneSignal     = new Signal();
	public readonly Signal DoSkipSceneSignal      = new Signal();
	public readonly Signal StartGameplaySignal    = new Signal();

	public AdvSceneRoot() {
	}
	
	protected override void Go() {
		TrySkipSceneSignal.AddListener(HandleTrySkipSceneSignal);
		InitContext();
	}

	void HandleTrySkipSceneSignal()
	{
		// The dialog is filled only in the load callback, so Show runs on the root that the load
		// hands back.
		sceneManager.LoadScene<GenericConfirmDialogRoot>(true, root =>
		{
			root.Show(GetSkipDialogParameters());
		}, true);
	}

	GenericConfirmDialogRoot.Parameters GetSkipDialogParameters()
	{
		return new GenericConfirmDialogRoot.Parameters()
				{
					actionConfirm = DoSkipSceneSignal.Dispatch,
					actionCancel = RestartSkipTimerSignal.Dispatch,
					textTitle = ls.GetText("ios.adventureskip.dialog"),
					textButtonCancel = ls.GetText("adventure_scene.skip.button.cancel"),
					textButtonConfirm = ls.GetText("adventure_scene.skip.button.skip")
				};
	}

	/// <summary>
	/// Needs the game root, UI root and pause UI root already held by sceneManager, and the three
	/// controllers on the game root's object.
	/// </summary>
	void InitContext() {
		var gr                 = sceneManager.Get<AdvSceneGameRoot>();
		var ur                 = sceneManager.Get<AdvSceneUIRoot>();
		var gc                 = gr.GetComponent<AdvSceneController>();
		var miniSceneController = gr.GetComponent<AdvMiniSceneController>();
		var hintController     = gr.GetComponent<AdvSceneHintController>();

		hintController.SetHintCooldownDuration(gr.sceneIdToLoad);
		hintController.signalUpdateHintTimer.AddListener(ur.UpdateHintCooldown);
		hintController.showCloseMiniSceneHintSignal.AddListener(ur.SpawnZoomedAreaCloseHint);
		hintController.updateHintDialogueSignal.AddListener(ur.UpdateDialogue);

		ur.OnZoomedAreaFrameChanged += miniSceneController.HandleMiniSceneFrameRectChanged;
		ur.OnHideZoomedArea += gc.HideMiniScenes;
		// Both the hint controller and the scene controller receive every hint press, in
		// subscription order.
		ur.HintPressed += hintController.HandleHintButtonPressed;
		ur.HintPressed += gc.HandleHintButtonPressed;

		ur.CompleteItemDragEndSignal.AddListener(gc.HandleCompleteItemDragEnd);
		ur.CompleteItemWasDraggedSignal.AddListener(gc.HandleCompleteItemWasDragged);

		miniSceneController.miniSceneShownSignal.AddListener(ur.ShowZoomedAreaFrame);
		miniSceneController.miniSceneHiddenSignal.AddListener(ur.HideZoomedAreaFrame);

		gc.OnFindableItemsChanged        += ur.UpdateSlots;
		gc.OnShowCloseMiniSceneHint      += ur.SpawnZoomedAreaCloseHint;
		// A pickup both moves the part into its UI slot and resets hint inactivity.
		gc.OnPartPickup                  += ur.MovePartToSlot;
		gc.OnPartPickup                  += hintController.ResetInactivity;
		gc.OnCompleteItemDragFailed      += ur.MoveCompleteItemBackToSlot;
        gc.sceneTappedSignal.AddListener(RestartSkipTimerSignal.Dispatch);
        
		//Setup Pause MenuSequence: current Scene-> HOPause -> Scene Selection
		var hoPauseRoot = sceneManager.Get<HOScenePauseUIRoot>();
		var gameRoot = sceneManager.Get<AdvSceneGameRoot>();
		gameRoot.SetupPauseUI<SceneBrowserRoot>(gc, ur, hoPauseRoot);
        StartGameplaySignal.AddListener(ur.GameplayStarted);
		StartGameplaySignal.AddListener(hintController.StartTracking);
        StartGameplaySignal.AddListener(RestartSkipTimerSignal.Dispatch);
        
        // Every RestartSkipTimerSignal dispatch, whether from game start, a scene tap or a
        // cancelled skip dialog, reruns the skip button.
        RestartSkipTimerSignal.AddListener(ur.skipButton.Run);
		ur.skipButton.clickedSignal.AddListener(TrySkipSceneSignal.Dispatch);
	}
}
}
