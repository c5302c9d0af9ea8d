/*
 * Enumerates a task's five states: init, prequest, normal, claim and wait.
 */
namespace PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks
{
	public enum State
	{
		TaskInit,
		TaskPrequest,
		TaskNormal,
		TaskClaim,
		TaskWait
	}
}
