/*
 * Runs a one-time tutorial introducing the building inventory. It is pending when the feature is
 * on, prestige is at least 20000, and a max-level building with an unfinished contract exists. The
 * tutorial must also be unseen and the inventory still locked. HasBuildingToStore caches that
 * building in maxedBuilding, which the zoom and overlay steps use, so IsPending must be evaluated
 * before Trigger. The coroutine zooms to the building and shows an intro popup, then unlocks the
 * inventory. It points at the building, then at its store button, and opens the buildings tab.
 * Finally it marks the tutorial seen, shows a closing speech and dispatches completion.
 */
using System.Collections;
using System.Linq;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Island.IsoItems;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using PearlsPeril.Tutorial;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.TriggerManager;

namespace PearlsPeril.Island
{
	public class BuildingInventoryPopupTrigger : ATrigger
	{
		const int         PRESTIGE_TO_UNLOCK = 20000;
		
		[Inject] public ICameraResolver 			cameraResolver;
		[Inject] public IFeaturesService	      	featuresService;
		[Inject] public IGameStateService           gameStateService;
		[Inject] public IGridMapService				gridMapService;
		[Inject] public IContext             		context;
		[Inject] public IIsoItemManager				isoItemManager;
		[Inject] public IIsoItemViewControllerService 	isoItemViewControllerService;
		[Inject] public ILocalizationService		localizationService;
		[Inject] public IResourceManager 			resourceManager;

		/// <summary>
		/// Set only in HasBuildingToStore, and keeps its last value when no building matches on a
		/// later check.
		/// </summary>
		IsoItem maxedBuilding;

		public override bool IsPending
		{
			get { return NeedsTutorial; }
		}

		public override bool IsFinal
		{
			get { return true; }
		}

		bool NeedsTutorial
		{
			get
			{
				// The && order means HasBuildingToStore, and so the assignment to maxedBuilding,
				// runs only after the feature and prestige checks pass.
				return IsFeatureEnabled() 
				       && HasEnoughPrestige()
				       && HasBuildingToStore()
				       && !gameStateService.GameData.HasSeenBuildingInventoryTutorial 
				       && !gameStateService.GameData.building_inventory.unlocked;
			}
		}

		bool HasEnoughPrestige()
		{
			return resourceManager.Prestige >= PRESTIGE_TO_UNLOCK;
		}

		public override void Trigger()
		{
			StartCoroutine(TutorialRoutine());
		}

		bool IsFeatureEnabled()
		{
			return featuresService.IsFeatureEnabled(FeatureType.BUILDING_INVENTORY);
		}
		
		 void ZoomToBuilding()
		{
			Camera camera = cameraResolver.Camera;

			// A fixed orthographic size is applied before centering on the building.
			camera.orthographicSize = 445;

			var viewController = isoItemViewControllerService.GetViewController(maxedBuilding);
			Vector3 viewPosition = viewController.GetViewPosition();

			// Only x and y follow the building; the camera keeps its own depth.
			viewPosition.z = camera.transform.position.z;

			camera.transform.position = cameraResolver.ClampPosition(viewPosition);
		}

		IEnumerator TutorialRoutine()
		{
			// first zoom in to show the big building for which big store unlocks
			ZoomToBuilding();

			// show the introduction to the new building inventory
			var pop = sceneManager.LoadScene<BuildingInventoryTutorialUIRoot>();
			// The first yield waits for the popup scene to load, and the second waits until its
			// root is destroyed, meaning the player closed it.
			yield return pop;
			yield return pop.ReturnValue.onDestroyedSignal.Await();

			// after the introduction unlock the new feature
			if (!gameStateService.GameData.building_inventory.unlocked)
			{
				isoItemManager.UnlockBuildingInventory();
			}

			yield return StartCoroutine(ShowSelectBuildingOverlayTutorial());

			yield return StartCoroutine(ShowStoreBuildingOverlayTutorial());

			var openBuildingInventory = context.Get<OpenInventory>();
			openBuildingInventory.Execute(InventoryTabType.Buildings);

			yield return sceneManager.Await<IslandInventoryRoot>();
			// The tutorial is marked seen only after the inventory root has loaded, which turns
			// NeedsTutorial false from then on.
			gameStateService.GameData.MarkBuildingInventoryTutorialAsSeen();

			yield return StartCoroutine(ShowCharacterSpeechTutorial());

			CompletedSignal.Dispatch();
		}

		bool HasBuildingToStore()
		{
			var maxedOutBuildings = gridMapService.GetAllItems(item =>
				item.IsBuilding && item.IsMaxLevel && !item.IsContractFinished);
			
			if (maxedOutBuildings != null
			    && maxedOutBuildings.Count > 0)
			{
				// Takes the first match in whatever order GetAllItems returns.
				maxedBuilding = maxedOutBuildings.First();
			}
			
			return maxedBuilding != null;
		}
		
		IEnumerator ShowSelectBuildingOverlayTutorial()
		{
			yield return sceneManager.LoadScene<TutorialOverlayRoot>();

			var overlay = sceneManager.Get<TutorialOverlayRoot>();
			overlay.IsBlocking = true;
						
			TutorialArrowInstruction arrowInstruction = new TutorialArrowInstruction(true, ArrowManager.ArrowOrientation.TopToBottom);

			// The collections button is moved over the building's on-screen position, so the arrow
			// and the tap target sit on the building itself.
			GameObject buildingButton = overlay.collectionsButton;
			var buttonCanvas = buildingButton.GetComponentInParent<Canvas>();
			var viewController = isoItemViewControllerService.GetViewController(maxedBuilding);
			buildingButton.transform.position = buttonCanvas.WorldToCanvasWorldSpace(viewController.GetViewPosition(), cameraResolver.Camera);
			
			
			overlay.ShowElement(buildingButton, null, arrowInstruction, false);

			yield return AwaitSignal.WaitFor(overlay.elementReleasedSignal);
			
			overlay.IsBlocking = false;

			sceneManager.Unload<TutorialOverlayRoot>();

			// Selects the building after the tap and before the next step, which looks up the
			// store button inside PanelSelectionBuildings.
			context.Get<SelectIsoItem>().Execute(maxedBuilding);
		}
		
		IEnumerator ShowStoreBuildingOverlayTutorial()
		{
			yield return sceneManager.LoadScene<TutorialOverlayRoot>();

			var overlay = sceneManager.Get<TutorialOverlayRoot>();
			overlay.IsBlocking = true;
			
			Vector2 bubblePosLow = new Vector2(500, 350);
			Vector2 characterOffset = new Vector2(0, 120);
            string bubbleText = localizationService.GetText("popup.storage.buildings.tutorial.step1");
			
			TutorialDialogueInstruction dialogueInstruction = new TutorialDialogueInstruction(
				bubbleText, bubblePosLow, characterOffset, maxWidth:1200, characterName:AnimatedCharacter.Name.leon, characterMood:AnimatedCharacter.Mood.normal);
			TutorialArrowInstruction arrowInstruction = new TutorialArrowInstruction(true, ArrowManager.ArrowOrientation.TopToBottom);
			IslandIsoUIController uiController = sceneManager.Get<IslandIsoUIRoot>().IslandIsoUiController;

			// Uses the first PanelStoreButtonRenderer found under the selection panel.
			GameObject storeButtonUI = uiController.PanelSelectionBuildings.GetComponentInChildren<PanelStoreButtonRenderer>().ButtonStore.gameObject;
			overlay.ShowElement(storeButtonUI, dialogueInstruction, arrowInstruction, false);
			
			yield return AwaitSignal.WaitFor(overlay.elementReleasedSignal);

			overlay.IsBlocking = false;
			
			sceneManager.Unload<TutorialOverlayRoot>();
		}

		IEnumerator ShowCharacterSpeechTutorial()
		{
			yield return sceneManager.LoadScene<TutorialOverlayRoot>();
			
			var overlay = sceneManager.Get<TutorialOverlayRoot>();
			overlay.IsBlocking = true;

			Vector2 bubblePosLow = new Vector2(600, 250);
			Vector2 characterOffset = new Vector2(0, 120);
			string bubbleText = localizationService.GetText("popup.storage.buildings.tutorial.step3");
			
			TutorialDialogueInstruction dialogueInstruction = new TutorialDialogueInstruction(
				bubbleText, bubblePosLow, characterOffset, true, maxWidth:1200, characterName:AnimatedCharacter.Name.leon , characterMood:AnimatedCharacter.Mood.normal);

			overlay.ShowDialogue(dialogueInstruction);
			
			while (!Input.GetButtonUp("Fire1")) yield return null;
			
			overlay.HideDialogue();
			
			overlay.IsBlocking = false;
			
			sceneManager.Unload<TutorialOverlayRoot>();
		}
	}
}
