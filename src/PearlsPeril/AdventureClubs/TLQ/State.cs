/*
 * Enumerates the quest flow states, from Init and Update through the prequest, running and
 * finished phases, ending with collecting a progression reward.
 */
namespace PearlsPeril.AdventureClubs.TLQ
{
	public enum State
	{
		Init,
		Update,
		Prequest,
		PrequestClaimTask,
		PrequestHelp,
		NewQuestAvailable,
		QuestRewardPopup,
		QuestRunning,
		QuestRunningIdle,
		QuestFinishedCollectReward,
		QuestFinishedShowingTimer,
		QuestRunningHelp,
		QuestRunningShowIsoTooltip,
		QuestRunningShowProgressionRewardTooltip,
		QuestRunningClaimTask,
		CollectProgressionReward
	}
}
