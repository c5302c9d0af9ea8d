/*
 * Holds the names of the ten task animations. Each one pairs with one trigger name in
 * AdventureClubsAnimationTaskTrigger, and LOADING pairs with SHOW_TASK_LOAD. A phase added to only
 * one of the two classes is left without a partner in the other.
 */
namespace PearlsPeril.AdventureClubs.Scripts.TLQ.Components.Tasks
{
	public static class AdventureClubsTaskAnimations
	{
		public const string ACTIVE = "AdventureClubsTLQTaskActiveAnimation";

		public const string ACTIVE_OUT = "AdventureClubsTLQTaskActiveOutAnimation";

		public const string CLAIM = "AdventureClubsTLQTaskClaimAnimation";

		public const string CLAIMED = "AdventureClubsTLQTaskClaimedAnimation";

		public const string LOADING = "AdventureClubsTLQTaskLoadingAnimation";

		public const string PREQUEST_ACTIVE = "AdventureClubsTLQTaskPrequestActiveAnimation";

		public const string PREQUEST_CLAIM = "AdventureClubsTLQTaskPrequestClaimAnimation";

		public const string PREQUEST_CLAIMED = "AdventureClubsTLQTaskPrequestClaimedAnimation";

		public const string WAIT = "AdventureClubsTLQTaskWaitAnimation";

		public const string WAIT_OUT = "AdventureClubsTLQTaskWaitOutAnimation";
	}
}
