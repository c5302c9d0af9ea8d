using JetBrains.Annotations;
using PearlsPeril.Shared;
using Alsanor.MinMVC;
using Alsanor.TriggerManager;

namespace PearlsPeril.Island
{
	/// <summary>
	/// This thrigger does not change countPopups (necessary to allow a popup
	/// trigger after showing this one) and is only pending on a session start.
	/// </summary>
	public class SessionStartTrackingTrigger : ATrigger
	{
		[Inject, UsedImplicitly]
		public SessionService sessionService;

		[Inject, UsedImplicitly]
		public TrackingService trackingService;

		public override bool IncreasesCount
		{
			get { return false; }
		}

		public override bool IsPending
		{
			get
			{
				// Pending until the island has been seen in this session, so the session start is
				// tracked once at the first return to the home screen.
				return !sessionService.islandSeen;
			}
		}

		public override void Trigger()
		{
			trackingService.TrackSessionStart();

			CompletedSignal.Dispatch();
		}
	}
}
