/*
 * Overlay that shows one Adventure Clubs tutorial panel at a time and waits for the continue
 * button. Each Show coroutine first hides everything. It then turns on its panel together with the
 * blocking panel and, by default, the dark layer, plus a highlight mask where one applies. It
 * yields until continueButton is clicked and then hides everything again. Because each step hides
 * on entry and on exit, steps can run back to back without leftover panels or masks.
 */
using System.Collections;
using PearlsPeril.AdventureClubs.Chat;
using PearlsPeril.AdventureClubs.Community;
using PearlsPeril.AdventureClubs.TLQ;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Signals;

namespace PearlsPeril.AdventureClubs.Tutorial
{
	public class AdventureClubsTutorialOverlay : ContextBehaviour
	{
		[SerializeField]
		private GameObject darkLayer;

		[SerializeField]
		private GameObject blockingPanel;

		[SerializeField]
		private Button continueButton;

		[Header("Masks")]
		[SerializeField]
		private GameObject maskTrophy;

		[SerializeField]
		private GameObject maskAdventureClubPoints;

		[Header("Tutorials")]
		[SerializeField]
		private AdventureClubsTlqTutorialHeadTaskView tutorialHeadTask;

		[SerializeField]
		private AdventureClubsTlqTutorialClubPointsView tutorialClubPoints;

		[SerializeField]
		private AdventureClubsTlqTutorialFinalRewardView tutorialFinalReward;

		[SerializeField]
		private AdventureClubsChatTutorialHintView tutorialChatHint;

		[SerializeField]
		private AdventureClubsCommunityTutorialJoinClub tutorialJoinClub;

		public IEnumerator ShowHeadTaskTutorial()
		{
			HideTutorials();
			// The head task step is the only one shown without the dark layer.
			ShowTutorial(tutorialHeadTask.gameObject, useDarkLayer: false);
			yield return new ButtonClickAwaitSignal(continueButton).Await();
			HideTutorials();
		}

		public IEnumerator ShowClubPointsTutorial()
		{
			HideTutorials();
			ShowTutorial(tutorialClubPoints.gameObject);
			// Highlights the club points area; only this step and the final reward step use a
			// mask.
			maskAdventureClubPoints.SetActive(value: true);
			yield return new ButtonClickAwaitSignal(continueButton).Await();
			HideTutorials();
		}

		public IEnumerator ShowFinalRewardTutorial()
		{
			HideTutorials();
			ShowTutorial(tutorialFinalReward.gameObject);
			maskTrophy.SetActive(value: true);
			yield return new ButtonClickAwaitSignal(continueButton).Await();
			HideTutorials();
		}

		public IEnumerator ShowChatHintTutorial()
		{
			HideTutorials();
			ShowTutorial(tutorialChatHint.gameObject);
			yield return new ButtonClickAwaitSignal(continueButton).Await();
			HideTutorials();
		}

		public IEnumerator ShowJoinClubTutorial()
		{
			HideTutorials();
			ShowTutorial(tutorialJoinClub.gameObject);
			yield return new ButtonClickAwaitSignal(continueButton).Await();
			HideTutorials();
		}

		private void ShowTutorial(GameObject tutorial, bool useDarkLayer = true)
		{
			tutorial.SetActive(value: true);
			blockingPanel.SetActive(value: true);
			// darkLayer is set either way, so passing false also turns off a dark layer left on.
			darkLayer.SetActive(useDarkLayer);
		}

		/// <summary>
		/// Resets every layer, mask and tutorial panel this overlay owns, whichever step was
		/// showing.
		/// </summary>
		private void HideTutorials()
		{
			darkLayer.SetActive(value: false);
			blockingPanel.SetActive(value: false);
			maskTrophy.SetActive(value: false);
			maskAdventureClubPoints.SetActive(value: false);
			tutorialHeadTask.gameObject.SetActive(value: false);
			tutorialClubPoints.gameObject.SetActive(value: false);
			tutorialFinalReward.gameObject.SetActive(value: false);
			tutorialChatHint.gameObject.SetActive(value: false);
			tutorialJoinClub.gameObject.SetActive(value: false);
		}
	}
}
