/*
 * Shows the running quest screen: time left, help button, club contribution, members bar and
 * tasks, plus the unlimited energy timer while that booster runs. The progress bar is animated to
 * the current overall contribution in a coroutine, with input blocked until that flow ends.
 */
using System.Collections;
using PearlsPeril.AdventureClubs.TLQ.Flows;
using PearlsPeril.AdventureClubs.TLQ.Components;
using PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks;
using PearlsPeril.BoosterTokens;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs.TLQ
{
	public class AdventureClubsTLQQuestRunningState : ATLQBaseState, ITLQState
	{
		[Inject]
		public AdventureClubsService adventureClubsService;
		
		[Inject]
		public IContext context;

		[Inject]
		public IBoosterTokenService boosterTokenService;

		public void OnEntry()
		{
			Show();
		}

		private void Show()
		{
			var tlqData = tlqService.Data;

			var timeLeft = view.GetTimeLeftView(this);
			timeLeft.Show(tlqData.challenge.TimeLeft());
			
			view.GetHelpButtonView(this).Show();

			if (boosterTokenService.HasUnlimitedEnergyRunning)
			{
				view.StartCoroutine (ShowUnlimitedEnergyTimer ());
			}

			var overallContributionView = view.GetOverallContributionView(this);
			overallContributionView.Show();
			// The contribution view is set directly from overall_contribution and goal, without
			// the animated flow that the progress bar uses.
			overallContributionView.UpdateWithData(tlqData.challenge.overall_contribution, tlqData.challenge.goal);

			var membersBarView = view.GetMembersBarView(this);
			membersBarView.Show(tlqData.challenge.members, tlqData.crest_id);

			var tasksView = view.GetTasksView(this);
			tasksView.Show();

			view.StartCoroutine(ShowProgressBar());
		}

		private IEnumerator ShowUnlimitedEnergyTimer()
		{
			// Waits one frame before getting and showing the timer, while Show itself carries on
			// synchronously.
			yield return null;
			var timer = view.GetUnlimitedEnergyTimer (this);
			timer.Show ();
		}

		private IEnumerator ShowProgressBar()
		{
			var progressBarView = view.GetProgressBarView(this);
			var unlimitedEnergyTimer = view.GetUnlimitedEnergyTimer(this);
			view.BlockInput();

			yield return context.Create<AdventureClubsTLQUpdateProgressBarFlow>()
				.Init(progressBarView, unlimitedEnergyTimer, tlqService.Data.challenge.overall_contribution, view.ScrollToUnlimitedEnergyTimerIfVisible).Execute();
			
			view.UnblockInput();
		}
	}
}
