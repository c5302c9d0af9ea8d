/*
 * Claims a progression reward on entry. The claim flow runs as a coroutine on the view with the
 * unlimited energy timer and a scroll callback, and once it finishes the state machine is asked to
 * pick the next state.
 */
using System.Collections;
using PearlsPeril.AdventureClubs.TLQ.Flows;
using PearlsPeril.Backend;
using Alsanor.MinMVC;
using Alsanor.Signals;


namespace PearlsPeril.AdventureClubs.TLQ
{
	public class AdventureClubsTLQCollectProgressionRewardState : ATLQBaseState, ITLQState<AdventureClubsTlqProgressionReward>
	{
		[Inject]
		public IContext context;

		public void OnEntry(AdventureClubsTlqProgressionReward progressionReward)
		{
			view.StartCoroutine(StartFlow(progressionReward));
		}

		private IEnumerator StartFlow(AdventureClubsTlqProgressionReward progressionReward)
		{
			yield return context
				.Create<AdventureClubsTLQClaimProgressionRewardFlow>()
				.Init(progressionReward, view.GetUnlimitedEnergyTimer(this), view.ScrollToUnlimitedEnergyTimerIfVisible)
				.Execute();
			fsm.Fire(Trigger.RequestStateUpdate);
		}
	}
}
