/*
 * Trigger-manager entry for gift links. It is pending while the mobile gifting feature is enabled
 * and a link is stored. When triggered, it runs the service's redeem routine and signals
 * completion only after that routine's popup has closed.
 */
using Alsanor.Coroutines;

using System.Collections;
using Alsanor.TriggerManager;
using Alsanor.MinMVC;

namespace PearlsPeril.MobileGifting
{
	public class MobileGiftingTrigger : ATrigger
	{
		[Inject]
		public IMobileGiftingService mobileGiftingService;

		public MobileGiftingTrigger ()
		{
		}

		public override bool IsFinal 
		{
			get 
			{
				return true;
			}
		}

		public override bool IncreasesCount 
		{
			get 
			{
				return false;
			}
		}

		public override bool IsPending 
		{
			get 
			{
				return mobileGiftingService.IsFeatureEnabled
						&& mobileGiftingService.HasGiftLink();
			}
		}

		public override void Trigger ()
		{
			// CompletedSignal is sent after the redeem and the success or error popup have
			// finished, not when the trigger starts.
			StartCoroutine(RedeemActiveGiftLinkRoutine());
		}

		private IEnumerator RedeemActiveGiftLinkRoutine ()
		{
			yield return mobileGiftingService.RedeemActiveGiftLinkRoutine ();
			CompletedSignal.Dispatch ();
		}
    }
}
