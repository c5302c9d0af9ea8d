/*
 * Enumerates the triggers that move the quest flow between its states, covering status results,
 * user taps, continuation and flow completion.
 */
namespace PearlsPeril.AdventureClubs.TLQ
{
	public enum Trigger
	{
		InitComplete,
		RequestStateUpdate,
		PrequestShownFirstTime,
		PrequestShown,
		PrequestFinished,
		NewQuestAvailable,
		QuestRunning,
		QuestRunningAndShowFirstTimeToday,
		FinishedQuest,
		FinishedQuestIsoRewardCollectable,
		ProgressionRewardReached,
		ClaimTask,
		HelpRequested,
		IsoRewardTapped,
		ProgressionRewardTapped,
		UserActionContinue,
		FlowFinished
	}
}
