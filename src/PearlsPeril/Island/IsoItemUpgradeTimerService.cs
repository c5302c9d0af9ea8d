/*
 * Keeps upgrade timers keyed by iso item. Scheduling an item's final timer also schedules a
 * building-complete notification at that time, and progress is derived from the remaining time.
 */
using System;
using PearlsPeril.Shared;

namespace PearlsPeril.Island
{
	public class IsoItemUpgradeTimerService : ATimerService<IsoItem>, IIsoItemUpgradeTimerService
	{
		[Alsanor.MinMVC.Inject]
		public NotificationService notificationService;

		protected override void OnFinalTimerScheduled(DateTime finalTime, IsoItem key)
		{
			notificationService.AddBuildingCompleteNotification(finalTime, key);
		}

		public float GetUpgradeProgress(IsoItem isoItem)
		{
			var remainingTime = GetTimeRemaining(isoItem);
			var completeTimer = isoItem.Config.complete_timer;
			// complete_timer is read as milliseconds: with 10000 and 2500 ms remaining, progress
			// is (10000 - 2500) / 10000 = 0.75.
			var returnValue = (completeTimer - (float)remainingTime.TotalMilliseconds) / completeTimer;
			return returnValue;
		}
	}
}
