/*
 * Drives the clubs iso tooltip: Start hides the tooltip and caches its content and InfoPanel
 * child, and each button click raises that content to last sibling and runs a show, hold and fade
 * sequence.
 */
using DG.Tweening;
using PearlsPeril.Shared;
using PearlsPeril.Shared.Iso;
using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PearlsPeril.Clubs.Iso
{
	[RequireComponent(typeof(FeatureIsoButton))]
	public class ClubsIsoTooltipConfig : FeatureIsoTooltipConfig
	{
		private FeatureIsoTooltip tooltip;
		private FeatureIsoButton button;
		private GameObject tooltipContent;
		private Transform infoPanel;

		protected override void Awake()
		{
			Context.Inject(this);
			base.Awake();
		}

		private void Start()
		{
			tooltip = GetComponent<FeatureIsoTooltip>();
			tooltip.SetVisible(false);
			tooltipContent = tooltip.GetCurrentContent();
			infoPanel = tooltipContent.transform.FindChild("InfoPanel");

			button = GetComponent<FeatureIsoButton>();
			button.onButtonClick.AddListener(HandleButtonClick);
		}

		private void HandleButtonClick()
		{
			tooltipContent.transform.SetAsLastSibling();
			StartCoroutine(FadeDescription());
		}

		IEnumerator FadeDescription()
		{
			tooltip.SetVisible(true);
  
			CanvasGroup canvasGroup = infoPanel.GetComponent<CanvasGroup>();
			// Alpha resets to 1 on each run, then after two seconds DOTween fades it to 0 over
			// half a second before the tooltip hides.
			canvasGroup.alpha = 1;
			yield return new WaitForSeconds(2);
			yield return canvasGroup.DOFade(0, .5f).WaitForCompletion();
			tooltip.SetVisible(false);
		}
	}
}
