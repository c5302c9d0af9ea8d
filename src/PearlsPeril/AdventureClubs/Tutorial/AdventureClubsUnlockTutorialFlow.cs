/*
 * Runs the Adventure Clubs unlock tutorial as one coroutine. It loads a simple tutorial overlay,
 * then shows the unlock popup and waits for it to be disabled. Next it points an arrow at the
 * Adventure Clubs building, waits for its button, and unloads the overlay. Last, it opens the
 * Adventure Clubs scene. A breadcrumb with the elapsed realtime is logged before each step, so
 * error reports show how far the flow got. The overlay field is set in Execute and read by the
 * later steps, so those steps depend on running through Execute.
 */
using System.Collections;
using PearlsPeril.AdventureClubs.Iso;
using PearlsPeril.Island;
using PearlsPeril.Shared;
using PearlsPeril.Tutorial;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Services.ErrorAnalytics;
using Alsanor.Signals;
using Alsanor.UnityFramework;

namespace PearlsPeril.AdventureClubs.Tutorial
{
	public class AdventureClubsUnlockTutorialFlow
	{
		[Inject]
		public ISceneManager sceneManager;

		[Inject]
		public IPPTime ppTime;

		private SimpleTutorialOverlayRoot overlay;

		public IEnumerator Execute()
		{
			yield return sceneManager.LoadScene<SimpleTutorialOverlayRoot>(true, null, true);
			overlay = sceneManager.Get<SimpleTutorialOverlayRoot>();
			AddBreadcrumb("ShowAdventureClubsUnlockPopup");
			yield return ShowAdventureClubsUnlockPopup();
			AddBreadcrumb("ShowAdventureClubsOverlayTutorial");
			yield return ShowAdventureClubsOverlayTutorial();
			AddBreadcrumb("OpenAdventureClubs");
			yield return OpenAdventureClubs();
		}

		private IEnumerator ShowAdventureClubsUnlockPopup()
		{
			// Blocking is off only while the unlock popup is open and is switched back on after
			// the popup's disabled signal.
			overlay.IsBlocking = false;
			Wooroutine<AdventureClubsUnlockUIRoot> unlockPopup = sceneManager.LoadSceneAndAwaitInitialization<AdventureClubsUnlockUIRoot>(true, true);
			yield return unlockPopup;
			yield return AwaitSignal.WaitFor(unlockPopup.ReturnValue.onDisabledSignal);
			overlay.IsBlocking = true;
		}

		private IEnumerator ShowAdventureClubsOverlayTutorial()
		{
			AdventureClubsIsoButton adventureClubsIsoButton = sceneManager.Get<IslandIsoRoot>().GetComponentInChildren<AdventureClubsIsoButton>(includeInactive: true);
			GameObject building = adventureClubsIsoButton.gameObject;
			adventureClubsIsoButton.ActivateButton(true);
			overlay.ActivateFeatureOverlayButton(building, overlay.FeatureButton);
			Vector3 offset = new Vector3(0f, -85f);
			// Subtracting the offset puts the arrow 85 units above the building's position.
			overlay.ShowArrow(building.transform.position - offset, ArrowManager.ArrowOrientation.TopToBottom, null);
			yield return new ButtonClickAwaitSignal(overlay.FeatureButton.GetComponent<Button>()).Await();
			// The overlay is unloaded before the Adventure Clubs scene is opened.
			yield return sceneManager.Unload<SimpleTutorialOverlayRoot>();
		}

		private IEnumerator OpenAdventureClubs()
		{
			Wooroutine<AdventureClubsUIRoot> adventureClubsRoutine = sceneManager.LoadSceneAndAwaitInitialization<AdventureClubsUIRoot>(false, true);
			yield return adventureClubsRoutine;
		}

		private void AddBreadcrumb(string action)
		{
			string message = $"[AdventureClubsUnlockTutorialFlow] do {action} after {ppTime.RealtimeSinceStartup} seconds";
			ErrorAnalytics.AddBreadcrumb(message);
		}
	}
}
