/*
 * Themes a popup for a newly available quest. A theme string picks one of five groups of scene
 * objects to show, along with the matching localized title and description. ShowTheme first hides
 * every group through DisableAll and then enables exactly one, so a second call with another theme
 * leaves nothing of the earlier theme visible. An unknown theme string is logged as an error, with
 * the theme in the context, and falls back to the default group and texts.
 */
using System.Collections.Generic;
using PearlsPeril.Localization;
using Shared.Audio;
using TMPro;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.Services.ErrorAnalytics;

namespace PearlsPeril.AdventureClubs
{
	public class AdventureClubsNewQuestAvailablePopupRoot : ABaseSceneRoot
	{
		/// <summary>
		/// Must be injected before ShowTheme runs, because every branch reads its title and
		/// description through it.
		/// </summary>
		[Inject]
		public ILocalizationService localizationService;
		
		[SerializeField]
		private TextMeshProUGUI TitleLabel;
		
		[SerializeField]
		private TextMeshProUGUI DescriptionLabel;
		
		/// <summary>
		/// Each theme array holds the objects shown together for that theme. Entries may be left
		/// empty in the inspector, because SetVisibility skips them.
		/// </summary>
		[SerializeField]
		private GameObject[] DefaultTheme;
		
		[SerializeField]
		private GameObject[] CoinsTheme;
		
		[SerializeField]
		private GameObject[] CashTheme;
		
		[SerializeField]
		private GameObject[] DoubleMisteryGiftTheme;
		
		[SerializeField]
		private GameObject[] EnergyTheme;

		public void ShowTheme(string theme)
		{
			DisableAll();
			
			switch (theme)
			{

				case "default":
					SetVisibility(DefaultTheme, true);
					TitleLabel.text = localizationService.GetText("popup.families.challenges.event.default.title");
					DescriptionLabel.text = localizationService.GetText("popup.families.challenges.event.default.description");
					break;
				case "coins":
					SetVisibility(CoinsTheme, true);
					TitleLabel.text = localizationService.GetText("popup.families.challenges.event.coins.title");
					DescriptionLabel.text = localizationService.GetText("popup.families.challenges.event.coins.description");
					break;
				case "cash":
					SetVisibility(CashTheme, true);
					TitleLabel.text = localizationService.GetText("popup.families.challenges.event.cash.title");
					DescriptionLabel.text = localizationService.GetText("popup.families.challenges.event.cash.description");
					break;
				case "double":
					SetVisibility(DoubleMisteryGiftTheme, true);
					TitleLabel.text = localizationService.GetText("popup.families.challenges.event.double.title");
					DescriptionLabel.text = localizationService.GetText("popup.families.challenges.event.double.description");
					break;
				case "energy":
					SetVisibility(EnergyTheme, true);
					TitleLabel.text = localizationService.GetText("popup.families.challenges.event.energy.title");
					DescriptionLabel.text = localizationService.GetText("popup.families.challenges.event.energy.description");
					break;
				// Covers null as well as any string not matched above. For example, "gold" logs
				// one error and then renders exactly like "default".
				default:
					var message = "TLQ theme not supported";
					var details = "The tlq theme is not supported. Showing the default theme";
					var context = new Dictionary<string, object>() {{"theme",theme}};
					Log.Error(message, details, context);

					SetVisibility(DefaultTheme, true);
					TitleLabel.text = localizationService.GetText("popup.families.challenges.event.default.title");
					DescriptionLabel.text = localizationService.GetText("popup.families.challenges.event.default.description");
					break;
			}
		}

		private void DisableAll()
		{
			SetVisibility(DefaultTheme, false);
			SetVisibility(CoinsTheme, false);
			SetVisibility(CashTheme, false);
			SetVisibility(DoubleMisteryGiftTheme, false);
			SetVisibility(EnergyTheme, false);
		}

		private void SetVisibility(GameObject[] gameObjects, bool visibility)
		{
			foreach (var gameObject in gameObjects)
			{
				// Unity's bool conversion is false for unassigned or destroyed objects, so those
				// entries are skipped instead of throwing.
				if(gameObject)
					gameObject.SetActive(visibility);
			}
		}
	}
}
