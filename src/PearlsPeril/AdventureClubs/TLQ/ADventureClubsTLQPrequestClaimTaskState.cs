/*
 * Claims a finished prequest task and moves the club into its running quest. On entry a coroutine
 * on the view blocks UI input and waits for the reward popup and claim flow, then for the prequest
 * finish flow. It then shows preloaders and waits for the service's Start call before unblocking
 * input. The top bar is shown in a coroutine that is not awaited, the quest-running help flow is
 * awaited, and only then is the state machine asked to re-evaluate its state.
 */
using System.Collections;
using PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks;
using PearlsPeril.AdventureClubs.TLQ.Flows;
using PearlsPeril.Backend;
using Alsanor.MinMVC;


namespace PearlsPeril.AdventureClubs.TLQ
{
	public class ADventureClubsTLQPrequestClaimTaskState : ATLQBaseState, ITLQState<AdventureClubsTlqTask, AdventureClubsTLQTaskView>
	{
		[Inject]
		public IContext context;

		public void OnEntry(AdventureClubsTlqTask task, AdventureClubsTLQTaskView taskView)
		{
			view.StartCoroutine(ClaimAndFinishPrequest(task, taskView));
		}

		private IEnumerator ClaimAndFinishPrequest(AdventureClubsTlqTask task, AdventureClubsTLQTaskView taskView)
		{
			BlockUIInteraction(true);

			yield return context
				.Create<AdventureClubsTLQShowTaskRewardPopupAndClaimRewardsFlow>()
				.Init("default", task, null)
				.Execute();

			yield return new AdventureClubsTLQFinishPrequestFlow(
				view.GetPrequestTopText(this),
				view.GetHelpButtonView(this),
				taskView,
				view.GetTasksView(this)
				).Execute();

			ShowPreloaders();
			yield return tlqService.Start();
			BlockUIInteraction(false);

			ShowTopBar();
			yield return ShowQuestRunningHelp();
			fsm.Fire(Trigger.RequestStateUpdate);
		}

		private void BlockUIInteraction(bool shouldBlock)
		{
			// Does nothing when no UI root is registered in the scene manager.
			AdventureClubsUIRoot adventureClubsUIRoot = sceneManager.Get<AdventureClubsUIRoot>();
			if (adventureClubsUIRoot != null)
			{
				adventureClubsUIRoot.BlockInteraction(shouldBlock);
			}
		}

		private void ShowPreloaders()
		{
			view.GetTopBarPreloader(this).Show();
			view.GetTasksPreloader(this).Show();
		}

		private void ShowTopBar()
		{
			// Started on its own, so the help flow below runs while the top bar is still being
			// shown.
			view.StartCoroutine(
				context
					.Create<AdventureClubsTLQShowTopBarWithoutAnimatingClubProgress>()
					.Init(view, view.GetOverallContributionView(this), view.GetTimeLeftView(this), view.GetHelpButtonView(this), view.GetProgressBarView(this), view.GetTopBarPreloader(this), tlqService.Data)
					.Execute()
			);
		}

		private IEnumerator ShowQuestRunningHelp()
		{
			yield return new AdventureClubsTLQShowQuestRunningHelpFlow(view.TutorialOverlayPrefab, tlqService).Execute();
		}
	}
}
