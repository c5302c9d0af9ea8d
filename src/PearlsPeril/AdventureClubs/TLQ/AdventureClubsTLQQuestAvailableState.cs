/*
 * Runs when a new quest is available. It shows the intro popups, starts the new quest on the
 * service and reveals the quest UI, then fires FlowFinished. Users who already saw the TLQ
 * unlocked popup get the new quest popup, the preloaders, the top bar and the weekly reward popup;
 * everyone else gets only the unlock popup. OnEntry shows the members bar at once from the old
 * data, and the coroutine shows it again from the refreshed data at the end.
 */
using System.Collections;
using DG.Tweening;
using PearlsPeril.AdventureClubs.TLQ.Components;
using PearlsPeril.AdventureClubs.TLQ.Flows;
using PearlsPeril.BoosterTokens;
using PearlsPeril.Localization;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs.TLQ
{
	public class AdventureClubsTLQQuestAvailableState : ATLQBaseState, ITLQState
	{
		[Inject]
		public IBoosterTokenService boosterTokenService;
		
		[Inject]
		public IContext context;

		public void OnEntry()
		{
			view.GetMembersBarView(this).Show(tlqService.Data.challenge.members, tlqService.Data.crest_id);
			view.StartCoroutine (Execute ());
		}

		private IEnumerator Execute()
		{
			var tlqData = tlqService.Data;
			// When the current challenge's time has run out, next_theme is used instead of theme,
			// so the popups carry the theme of the quest that is about to start.
			var theme = tlqData.challenge.TimeLeft().TotalSeconds <= 0 ? tlqData.challenge.next_theme : tlqData.challenge.theme;

			if (tlqService.HasUserSeenTlqUnlockedPopup())
			{
				yield return new AdventureClubsTLQShowNewQuestAvailablePopupFlow(theme).Execute();

				view.GetTopBarPreloader(this).Show();
				view.GetTasksPreloader(this).Show();

				yield return tlqService.Start();

				// tlqService.Start replaces the data, so the cached reference is read again before
				// the members bar uses it at the end.
				tlqData = tlqService.Data;

				yield return ShowTopBarAndWaitTillVisible();
				yield return ShowWeeklyRewardPopup(theme);

				view.GetTasksView(this).Show();

				if (boosterTokenService.HasUnlimitedEnergyRunning)
				{
					view.GetUnlimitedEnergyTimer (this).Show ();
				}
			}
			else
			{
				yield return new AdventureClubsTLQShowWeeklyQuestUnlockedPopupFlow().Execute();
				yield return tlqService.Start();
				tlqData = tlqService.Data;
			}

			view.GetMembersBarView (this).Show (tlqData.challenge.members, tlqData.crest_id, true);

			fsm.Fire(Trigger.FlowFinished);
		}


		private IEnumerator ShowTopBarAndWaitTillVisible()
		{
			yield return context.Create<AdventureClubsTLQShowTopBarWithoutAnimatingClubProgress>()
				.Init(view, 
					view.GetOverallContributionView(this),
					view.GetTimeLeftView(this),
					view.GetHelpButtonView(this),
					view.GetProgressBarView(this),
					view.GetTopBarPreloader(this),
					tlqService.Data).Execute();
		}

		private IEnumerator ShowWeeklyRewardPopup(string theme)
		{
			var progressBar = view.GetProgressBarView(this);

			yield return new AdventureClubsTLQShowWeeklyRewardPopupFlow(theme, progressBar.IsoRewardIconContainer).Execute();
		}
	}
}
