/*
 * Shows the prequest head-task tutorial in an overlay instantiated under the UI root's tutorial
 * panel. When the tutorial coroutine finishes it records the tutorial as seen and fires
 * UserActionContinue. Leaving the state destroys the overlay if it still exists.
 */
using System.Collections;
using PearlsPeril.AdventureClubs.Tutorial;
using UnityEngine;


namespace PearlsPeril.AdventureClubs.TLQ
{
	public class AdventureClubsTLQPrequestHelpState : ATLQBaseState, ITLQState
	{
		private AdventureClubsTutorialOverlay tutorialOverlay;

		public void OnEntry()
		{
			Transform tutorialOverlayPanel = sceneManager.Get<AdventureClubsUIRoot>().TutorialOverlayPanel;
			tutorialOverlay = Object.Instantiate(view.TutorialOverlayPrefab, tutorialOverlayPanel, false);
			view.StartCoroutine(ShowTutorial());
		}

		public override void OnExit(bool isReentry)
		{
			if (tutorialOverlay != null)
			{
				// Detached first because Destroy only takes effect at the end of the frame.
				tutorialOverlay.transform.parent = null;
				Object.Destroy(tutorialOverlay.gameObject);
				tutorialOverlay = null;
			}
			base.OnExit(isReentry);
		}

		private IEnumerator ShowTutorial()
		{
			yield return tutorialOverlay.ShowHeadTaskTutorial();
			tlqService.MarkPrequestTutorialAsSeen();
			fsm.Fire(Trigger.UserActionContinue);
		}
	}
}
