/*
 * Shows one level state of an iso item. Buildings get a level label and a row of stars, while
 * monuments and any overridden state get a single text label. A non-null levelTextOverride takes
 * priority over the building view and shows that localization key instead.
 */
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Shared.Scripts.UI;

namespace PearlsPeril.Island
{
	public class PanelStateInfo : ContextBehaviour
	{
		[SerializeField] private TextMeshProUGUI labelLevel = null;
		[SerializeField] private TextMeshProUGUI labelLevelMonument = null;

		[SerializeField] private Image[] stars = null;
		[SerializeField] private Sprite spriteStarEmpty = null;
		[SerializeField] private Sprite spriteStar = null;

		[SerializeField] private GameObject panelBuilding = null;

		[Inject]
		public ILocalizationService localizationService;

		private void Awake()
		{
			Context.Inject(this);
		}

		public void Show(IsoItem item, int level, string levelTextOverride)
		{
			panelBuilding.SetActive(item.IsBuilding && levelTextOverride == null);
			labelLevelMonument.gameObject.SetActive(item.IsMonument || levelTextOverride != null);

			if (item.IsBuilding && levelTextOverride == null)
			{
				labelLevel.text = localizationService.GetText("popup.ios.upgrade.level", new LocaParam("amount", level));
				for (int i = 0; i < stars.Length; i++)
				{
					// Stars below the level are filled; level 2 with 5 stars fills stars 0 and 1
					// and leaves 2 to 4 empty.
					stars[i].SetSprite(i >= level ? spriteStarEmpty : spriteStar);
				}
			}
			else if (levelTextOverride != null)
			{
				labelLevelMonument.text = localizationService.GetText(levelTextOverride);
			}
			else
			{
				// Levels are zero-based here, so both numbers are shown plus one; level 0 with a
				// max of 3 reads as 1 and 4.
				labelLevelMonument.text = localizationService.GetText(
						"popup.buildings.upgrade.progress_state",
						new LocaParam("amount1", level + 1),
						new LocaParam("amount2", item.MaxLevel + 1)
					);
			}
		}
	}
}
