/*
 * Fills the families tooltip panel's title and body with localized text.
 */
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;

namespace PearlsPeril.Clubs.Iso
{
	public class ClubsIsoTooltipInfoPanel : ContextBehaviour
	{
		[MinMVC.Inject]
		public LocalizationService localization;

		[SerializeField]
		private TextMeshProUGUI titel;
		[SerializeField]
		private TextMeshProUGUI body;

		private void Awake()
		{
			// Injecting in Awake makes localization available before Start reads it.
			Context.Inject(this);
		}

		private void Start()
		{
			titel.text = localization.GetText("popup.families.families");
			body.text = localization.GetText("popup.ios.families.teaser");
		}
	}
}
