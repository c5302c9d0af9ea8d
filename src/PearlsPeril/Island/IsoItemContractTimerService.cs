/*
 * Timer service keyed by island items; when the base class reports the time of the final scheduled
 * timer, that time is passed on as an all-contracts-finished notification.
 */
using System;
using PearlsPeril.Shared;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
	public class IsoItemContractTimerService : ATimerService<IsoItem>, IIsoItemContractTimerService
	{
		[Inject]
		public NotificationService notificationService;

		protected override void OnFinalTimerScheduled(DateTime finalTime, IsoItem key)
		{
			notificationService.AddAllContractsFinishedNotification(finalTime);
		}
	}
}
