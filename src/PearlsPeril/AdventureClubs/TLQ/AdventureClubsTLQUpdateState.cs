/*
 * Picks the next state from the service's current data and fires the matching trigger as soon as
 * the state is entered. The conditions are checked in a fixed order: prequest, collectable ISO
 * reward, finished quest, new quest, first opening today, available progression reward, and
 * otherwise the running quest. The first condition that holds wins. For example, a finished quest
 * with a new quest also available fires the finished quest trigger.
 */
namespace PearlsPeril.AdventureClubs.TLQ
{
	public class AdventureClubsTLQUpdateState : ATLQBaseState, ITLQState
	{
		public void OnEntry()
		{
			FireNextTrigger();
		}

		private void FireNextTrigger()
		{
			if (tlqService.IsPrequestRunning())
			{
				if (tlqService.IsPrequestShownTheFirstTime())
				{
					fsm.Fire(Trigger.PrequestShownFirstTime);
				}
				else
				{
					fsm.Fire(Trigger.PrequestShown);
				}
			}
			else if(tlqService.IsIsoRewardCollectable())
			{
				fsm.Fire(Trigger.FinishedQuestIsoRewardCollectable);
			}
			else if(tlqService.IsQuestFinished())
			{
				fsm.Fire<Quest>(fsm.FinishedQuestTrigger, tlqService.GetCurrentQuest());
			}
			else if (tlqService.IsNewQuestAvailable())
			{
				fsm.Fire(Trigger.NewQuestAvailable);
			}
			else if(tlqService.IsQuestRunningAndTLQOpenedFirstTimeToday())
			{
				fsm.Fire(Trigger.QuestRunningAndShowFirstTimeToday);
			}
			else if(tlqService.IsProgressionRewardAvailableForCollection())
			{
				var progressionReward = tlqService.GetAvailableProgressionReward();
				fsm.Fire<global::PearlsPeril.Backend.AdventureClubsTlqProgressionReward>(fsm.ProgressionRewardReachedTrigger, progressionReward);
			}
			else
			{
				fsm.Fire<Quest>(fsm.QuestRunningTrigger, tlqService.GetCurrentQuest());
			}
		}
	}
}
