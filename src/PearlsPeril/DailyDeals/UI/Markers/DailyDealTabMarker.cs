/*
 * Tab marker that fades in on deal updates while the model's ShouldShowTabMarker flag is set, and
 * fades out when Disable clears that flag.
 */
using DG.Tweening;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using UnityEngine;

namespace PearlsPeril.DailyDeals.UI.Markers
{
	public class DailyDealTabMarker : DailyDealMarker
	{
		[SerializeField] private float fadeTime = 0.6f;

        protected override void Awake()
		{
			base.Awake();
			// A zero-duration fade hides the image instantly at startup.
			marker.DOFade(0, 0);
		}

		public void Disable()
		{
			marker.DOFade(0, fadeTime);
			dailyDealModel.ShouldShowTabMarker = false;
		}

		protected override void OnDailyDealUpdate()
		{
			base.OnDailyDealUpdate();

			if (dailyDealModel.ShouldShowTabMarker)
			{
				marker.DOFade(1, fadeTime);
			}
		}
	}
}
