/*
 * Trigger that starts the Adventure Clubs unlock tutorial when it has not been seen yet and the
 * feature is both unlocked and available. Triggering moves the main camera to a fixed view and
 * runs AdventureClubsUnlockTutorialFlow as a coroutine.
 */
using System.Collections;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.TriggerManager;

namespace PearlsPeril.AdventureClubs.Tutorial
{
	public class AdventureClubsUnlockTutorialTrigger : ATrigger
	{
		[Inject]
		public AdventureClubsService adventureClubsService;

		[Inject]
		public IContext context;

		public override bool IsFinal => true;

		public override bool IsPending => NeedsTutorial;

		public bool NeedsTutorial => !adventureClubsService.HasSeenUnlockTutorial && adventureClubsService.IsFeatureUnlocked && adventureClubsService.IsFeatureAvailable;

		public override void Trigger()
		{
			FocusCameraOnAdventureClubsBuilding();
			StartCoroutine(ShowAdventureClubsTutorial());
		}

		private void FocusCameraOnAdventureClubsBuilding()
		{
			GameObject gameObject = Camera.main.gameObject;
			// Only x, y and the orthographic size change; the camera keeps its z.
			gameObject.transform.position = new Vector3(1970f, 650f, gameObject.transform.position.z);
			gameObject.GetComponent<Camera>().orthographicSize = 550f;
		}

		private IEnumerator ShowAdventureClubsTutorial()
		{
			yield return context.Create<AdventureClubsUnlockTutorialFlow>().Execute();
		}
	}
}
