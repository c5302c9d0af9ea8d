/*
 * Runs the one-time collections introduction as a coroutine. It shows an unlock popup, then a
 * blocking tutorial overlay pointing at the collections button, then saves that the intro was seen
 * and opens the collections UI with its introduction view. The first two steps wait via yield
 * until the player finishes them; the final scene loads start without being awaited. The trigger
 * creates the flow through its context, which fills the injected fields.
 */
using Alsanor.MinMVC;
using Alsanor.UnityFramework;
using PearlsPeril.Island;
using System.Collections;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.Signals;
using PearlsPeril.Localization;
using PearlsPeril.Tutorial;
using PearlsPeril.Shared;
using PearlsPeril.GameState;

namespace PearlsPeril.Collections
{

	public class CollectionsTutorialFlow
	{
		[Inject]
		public ISceneManager sceneManager;

		[Inject]
		public ILocalizationService localizationService;

		[Inject]
		public IPlayerPrefsService playerPrefsService;

		[Inject]
		public TrackingService trackingService;

		private const string ISO_BUTTON_TAG = "feature - iso - collections";

		private static readonly Vector2 bubblePosLow = new Vector2(600, 420);

		/// <summary>
		/// The seen flag is written only after the overlay is released, so leaving during the popup
		/// or overlay leaves hasSeenCollectionsIntro unset.
		/// </summary>
		public IEnumerator Execute()
		{
			yield return ShowUnlockPopup();
			yield return ShowOverlayTutorial();
			SavePlayerPrefs();
			ShowIntroduction();
		}

		private IEnumerator ShowUnlockPopup()
		{
			// Waits first for the popup to load, then for its disabled signal, that is, until the
			// player closes it.
			var unlockPopup = sceneManager.LoadSceneAndAwaitInitialization<CollectionsUnlockUIRoot>(true, true);
			yield return unlockPopup;
			yield return AwaitSignal.WaitFor(unlockPopup.ReturnValue.onDisabledSignal);
		}

		private IEnumerator ShowOverlayTutorial()
		{
			yield return sceneManager.LoadScene<TutorialOverlayRoot>(true);

			TutorialOverlayRoot overlay = sceneManager.Get<TutorialOverlayRoot>();
			overlay.IsBlocking = true;

			string bubbleText = localizationService.GetText("popup.collections.tutorial.unlockedpopup.building");
			TutorialDialogueInstruction dialogueInstruction = new TutorialDialogueInstruction(bubbleText, bubblePosLow, BubbleLayout.BubbleGeneralAlignment.Left, BubbleLayout.BubbleEdgeAlignment.Center, AnimatedCharacter.Name.edwin, AnimatedCharacter.Mood.normal, false);
			TutorialArrowInstruction arrowInstruction = new TutorialArrowInstruction(true, ArrowManager.ArrowOrientation.TopToBottom);
			GameObject buildingButton = overlay.collectionsButton;
			// Moves the overlay's button onto the tagged side-bar button, converted into this
			// canvas's space, so the highlight lines up with the real button.
			buildingButton.transform.position = CalculateTheButtonPosition(overlay.collectionsButton);
			overlay.ShowElement(buildingButton, dialogueInstruction, arrowInstruction, false);
			// Resumes once the player releases the highlighted element; the overlay is unloaded
			// only after that.
			yield return AwaitSignal.WaitFor(overlay.elementReleasedSignal);

			sceneManager.Unload<TutorialOverlayRoot>();
		}

		private Vector3 CalculateTheButtonPosition(GameObject buildingButton)
		{
			// Needs an active object with this tag in the scene; without one, sideBarButton is
			// null and the position read fails.
			GameObject sideBarButton = GameObject.FindGameObjectWithTag(ISO_BUTTON_TAG);
			Canvas canvas = buildingButton.GetComponentInParent<Canvas>();

			return UIExtensions.WorldToCanvasWorldSpace(canvas, sideBarButton.transform.position, Camera.main);
		}

		private void SavePlayerPrefs()
		{
			playerPrefsService.Save(data =>
			{
				data.collectionsInfo.hasSeenCollectionsIntro = true;
				trackingService.Track("ui_usage__collections_open_unlock");
			});
		}

		private void ShowIntroduction()
		{
			// Neither scene load is awaited; the introduction view is shown only once the
			// collections root completes initialization.
			sceneManager.LoadScene<PearlsPeril.Island.LoaderSceneUIRoot>(false, null, true);
			sceneManager.LoadSceneAndAwaitInitialization<CollectionsUIRoot>(true, true).OnComplete += (Wooroutine<CollectionsUIRoot> rootWoo) =>
			{
				rootWoo.ReturnValue.introductionView.Show();
			};
		}
	}
}
