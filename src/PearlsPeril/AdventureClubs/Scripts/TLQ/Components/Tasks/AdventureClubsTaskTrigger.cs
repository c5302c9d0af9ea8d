/*
 * Enumerates the triggers that move a task between its display states.
 */
namespace PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks
{
	public enum AdventureClubsTaskTrigger
	{
		ShowTaskLoad,
		InitTask,
		ShowTaskPrequest,
		ShowTaskNormal,
		ShowTaskClaim,
		ShowTaskClaimed,
		ShowTaskWait
	}
}
