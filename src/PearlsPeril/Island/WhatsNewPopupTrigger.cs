/*
 * Trigger for the "what's new" popup. Each read of IsPending refreshes the popup config. Trigger
 * starts the popup only when a config entry exists. It increments the entry's shown count before
 * the popup shows, and dispatches CompletedSignal once the popup's coroutine ends.
 */
using System.Collections;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.TriggerManager;

namespace PearlsPeril.Island
{
	public class WhatsNewPopupTrigger : ATrigger
	{
		[Inject]
		public IWhatsNewService whatsNewService;

		[Inject]
		public IWooroutineRunner wooroutineRunner;

		public override bool IsPending
		{
			get {
				return whatsNewService.RefreshPopupConfig();
			}
		}

		public override bool IncreasesCount
		{
			get
			{
				return whatsNewService.HasConfigEntry;
			}
		}

		public override void Trigger()
		{
			if (whatsNewService.HasConfigEntry)
			{
				wooroutineRunner.StartCoroutine(ShowPopup(), null);
			}
		}

		IEnumerator ShowPopup()
		{
			whatsNewService.UpdateConfigShownCount();
			yield return whatsNewService.ShowPopup();
			CompletedSignal.Dispatch();
		}
	}
}
