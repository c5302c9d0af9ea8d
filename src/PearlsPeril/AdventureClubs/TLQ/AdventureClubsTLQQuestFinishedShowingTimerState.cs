/*
 * Shows the quest finished texts and the time left, then waits for the service's
 * NewQuestAvailableSignal to request a state update. The listener is added on entry and removed in
 * OnExit, so a signal that arrives after leaving this state fires nothing.
 */
using PearlsPeril.Backend;

namespace PearlsPeril.AdventureClubs.TLQ
{
	public class AdventureClubsTLQQuestFinishedShowingTimerState : ATLQBaseState, ITLQState
	{
		public void OnEntry()
		{
			view.GetQuestFinishedTopText (this).Show ();
			view.GetTimeLeftView (this).Show (tlqService.Data.challenge.TimeLeft ());
			view.GetQuestFinishedContentView(this).Show();

			tlqService.NewQuestAvailableSignal.AddListener(HandleOnNewQuestAvailable);
		}

		public override void OnExit(bool isReentry)
		{
			base.OnExit(isReentry);

			tlqService.NewQuestAvailableSignal.RemoveListener(HandleOnNewQuestAvailable);
		}

		private void HandleOnNewQuestAvailable()
		{
			fsm.Fire(Trigger.RequestStateUpdate);
		}
	}
}
