/*
 * Shows the popup for a won ISO item reward and reports the claim click to listeners through
 * onClaimClicked. Show reads the item config from the reward view to set the item's localized
 * name, plays a sound and fills the headline and button texts. A click plays a second sound before
 * dispatching.
 */
using PearlsPeril.AdventureClubs.Components;
using PearlsPeril.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Shared.Audio;

namespace PearlsPeril.AdventureClubs.TLQ
{
	public class AdventureClubsISORewardUIRoot : ABaseSceneRoot
	{
		[Inject]
		public ILocalizationService localizationService;
		
		[Inject]
		[HideInInspector]
		public AudioController audioController;

		/// <summary>
		/// Listeners receive one dispatch per click of claimButton, raised after the claim sound is
		/// started.
		/// </summary>
		public PPSignal onClaimClicked = new PPSignal ();

		[SerializeField]
		private TMP_Text headlineField;
		[SerializeField]
		private TMP_Text itemNameField;

		[SerializeField]
		private TMP_Text claimButtonField;
		[SerializeField]
		private Button claimButton;
		
		[SerializeField]
		private AdventureClubsIsoItemRewardView isoRewardItem;

		void Start()
		{
			claimButton.onClick.AddListener(HandleOnClaimClicked);
		}

		public void Show()
		{
			var itemConfig = isoRewardItem.IsoItemConfig;

			audioController.PlaySFX("ho_highscore_epic.mp3");
			headlineField.text = localizationService.GetText("popup.families.quest_complete");
			itemNameField.text = localizationService.GetIsoItemName(itemConfig.id);
			claimButtonField.text = localizationService.GetText("popup.families.challenge.reward_claim");
		}

		private void HandleOnClaimClicked()
		{
			audioController.PlaySFX("iso_resource_prestige_drop.mp3");
			onClaimClicked.Dispatch ();
		}
	}
}
