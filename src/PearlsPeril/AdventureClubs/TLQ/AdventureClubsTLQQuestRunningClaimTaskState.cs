/*
 * Plays the sequence that follows claiming a task while a quest runs: the reward popup and claim,
 * a state check, points flying into the club bar, updates to the members and progress bars, then
 * the task card's claimed and reload animations. Input is blocked from the start of the flow until
 * just before FlowFinished. didExit is reset on entry and set in OnExit, so the coroutine can stop
 * if the state machine leaves this state during the popup.
 */
using System.Collections;
using PearlsPeril.AdventureClubs.TLQ.Components;
using PearlsPeril.AdventureClubs.TLQ.Flows;
using PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks;
using PearlsPeril.Backend;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs.TLQ
{
	public class AdventureClubsTLQQuestRunningClaimTaskState : ATLQBaseState, ITLQState<AdventureClubsTlqTask, AdventureClubsTLQTaskView>
	{
		[Inject]
		public IContext context;

		private bool didExit;
		private RectTransform rectPosition;

		public void OnEntry(AdventureClubsTlqTask task, AdventureClubsTLQTaskView taskView)
		{
			didExit = false;
			// Stored because the icon's world position is only read after the popup flow, where it
			// serves as the start point of the points animation.
			rectPosition = taskView.TaskScorePointsIcon;

			view.StartCoroutine(StartFlow(task, taskView));
		}
		
		private IEnumerator StartFlow(AdventureClubsTlqTask task, AdventureClubsTLQTaskView taskView)
		{
			view.BlockInput ();

			var currentTheme = tlqService.Data.challenge.theme;

			yield return context.Create<AdventureClubsTLQShowTaskRewardPopupAndClaimRewardsFlow>()
				.Init(currentTheme, task, () => view.GetUnlimitedEnergyTimer(this) )
				                    .Execute();

			// In case the competition has ended while showing the task rewards popup
			// fire the trigger to update and stop the flow here and don't update the contribution bars
			fsm.Fire(Trigger.RequestStateUpdate);
			if(didExit)
			{
				yield break;
			}

			var clubPointsView = view.GetOverallContributionView(this);
			// Read after the claim flow, so it holds the updated total that the progress bar later
			// animates to.
			int progressToShow = tlqService.Data.challenge.overall_contribution;

			yield return new AdventureClubsTLQAnimateTaskContributionTowardsBarFlow(
				clubPointsView, 
				this.rectPosition.position, 
				clubPointsView.transform.position,
				task, 
				tlqService.Data.challenge.overall_contribution,
				tlqService.Data.challenge.goal)
				.Execute();

			UpdatePlayerContribution();

			yield return UpdateProgressBar(progressToShow);
			yield return ClaimAndLoadTaskView(taskView);
			
			view.UnblockInput();
			
			fsm.Fire(Trigger.FlowFinished);
		}

		private void UpdatePlayerContribution()
		{
			var membersBarView = view.GetMembersBarView(this);
			membersBarView.UpdatePlayerContribution(tlqService.GetPlayerMember());
		}

		private IEnumerator UpdateProgressBar(int progressToShow)
		{
			var progressBarView = view.GetProgressBarView(this);
			var unlimitedEnergyTimer = view.GetUnlimitedEnergyTimer(this);
			
			AdventureClubsTLQUpdateProgressBarFlow adventureClubsTlqUpdateProgressBarFlow = context.Create<AdventureClubsTLQUpdateProgressBarFlow> ().Init (progressBarView, unlimitedEnergyTimer, progressToShow, view.ScrollToUnlimitedEnergyTimerIfVisible);
			yield return adventureClubsTlqUpdateProgressBarFlow.Execute ();
		}

		private IEnumerator ClaimAndLoadTaskView(AdventureClubsTLQTaskView taskView)
		{
			// Each call is awaited, so the claimed animation finishes before the loading animation
			// starts.
			yield return taskView.TriggerAndWaitForTaskAnimation("AdventureClubsTLQTaskClaimedAnimation", "ShowTaskClaimedTrigger");
			yield return taskView.TriggerAndWaitForTaskAnimation("AdventureClubsTLQTaskLoadingAnimation", "ShowLoadTaskTrigger");
		}

		public override void OnExit(bool isReentry)
		{
			base.OnExit(isReentry);

			didExit = true;
		}
	}
}
