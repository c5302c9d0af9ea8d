/*
 * Collects the final club reward after a quest ends. If that reward is an ISO item, the state
 * shows the ISO reward popup and then starts a flow that claims the item by id and loads the
 * island. A null reward or any other type does nothing. The claim flow runs on wooroutineRunner
 * rather than on the view, and no trigger is fired here.
 */
using System.Collections;
using PearlsPeril.AdventureClubs.TLQ.Flows;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs.TLQ
{
	public class AdventureClubsTLQQuestFinishedCollectRewardState : ATLQBaseState, ITLQState
	{
		[Inject]
		public RewardService rewardService;

		[Inject]
		public IContext context;

		public void OnEntry()
		{
			view.StartCoroutine(StartFlow());
		}

		private IEnumerator StartFlow()
		{
			yield return ShowReward ();
		}

		private IEnumerator ShowReward()
		{
			var tlqData = tlqService.Data;
			Reward<Resource> adventureClubFinalReward = rewardService.GetAdventureClubFinalReward (tlqData);
			if (adventureClubFinalReward != null && adventureClubFinalReward.Item.Type == ResourceType.IsoItem)
			{
				yield return new AdventureClubsTLQShowIsoRewardPopupFlow().Execute();

				var flow = context
					.Create<AdventureClubsTLQClaimIsoRewardAndLoadIslandFlow>()
					.Init(adventureClubFinalReward.Item.Id);
				
				wooroutineRunner.StartCoroutine (flow.Execute());
			}
		}
	}
}
