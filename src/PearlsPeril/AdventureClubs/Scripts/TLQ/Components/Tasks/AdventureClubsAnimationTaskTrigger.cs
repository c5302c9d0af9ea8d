/*
 * Holds the trigger names for the ten task animation phases: loading, the three prequest phases,
 * and active, claim, claimed and wait with their out variants.
 */
namespace PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks
{
	public static class AdventureClubsAnimationTaskTrigger
	{
		public const string SHOW_TASK_LOAD = "ShowLoadTaskTrigger";

		public const string SHOW_TASK_PREQUEST_ACTIVE = "ShowTaskPrequestActiveTrigger";

		public const string SHOW_TASK_PREQUEST_CLAIM = "ShowTaskPrequestClaimTrigger";

		public const string SHOW_TASK_PREQUEST_CLAIMED = "ShowTaskPrequestClaimedTrigger";

		public const string SHOW_TASK_ACTIVE = "ShowTaskActiveTrigger";

		/// <summary>
		/// Only the active and wait phases have an out trigger; the prequest phases have none.
		/// </summary>
		public const string SHOW_TASK_ACTIVE_OUT = "ShowTaskActiveOutTrigger";

		public const string SHOW_TASK_CLAIM = "ShowTaskClaimTrigger";

		public const string SHOW_TASK_CLAIMED = "ShowTaskClaimedTrigger";

		public const string SHOW_TASK_WAIT = "ShowTaskWaitTrigger";

		public const string SHOW_TASK_WAIT_OUT = "ShowTaskWaitOutTrigger";
	}
}
