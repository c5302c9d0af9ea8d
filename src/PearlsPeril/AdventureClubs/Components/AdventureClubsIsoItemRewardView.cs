/*
 * Shows the item reward of the current club quest. Awake injects the services, reads the
 * "iso_item" entry from the current quest rewards and resolves its config. Each OnEnable then
 * starts loading the item's sprite pair and writes the prestige text, so the icon reloads whenever
 * the view is re-enabled.
 */
using System.Collections;
using PearlsPeril.Config;
using PearlsPeril.Island;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using global::Shared.Scripts.UI;

namespace PearlsPeril.AdventureClubs.Components
{
	public class AdventureClubsIsoItemRewardView : ContextBehaviour
	{
		#region Editor 

		[SerializeField] private Image icon;
		[SerializeField] private Image iconFirstFrame;
		[SerializeField] private TMP_Text prestigeLabel;

		#endregion


		#region Properties

		public IsoItemConfig IsoItemConfig { get; private set; }

		#endregion

		#region Injects

		[Inject]
		public AdventureClubsService adventureClubsService;

		[Inject]
		public IIsoLoaderService isoLoaderService;

		[Inject]
		public IConfigService configService;

		#endregion

		#region Monobehaviour Methods

		private void Awake()
		{
			Context.Inject(this);

			// Indexing by "iso_item" assumes the current rewards contain that key, and the value
			// is turned into a string to look up the config dictionary.
			var isoItemId = adventureClubsService.GetCurrentQuestRewards()["iso_item"];

			IsoItemConfig = GetIsoItemConfig(isoItemId.ToString());
		}

		private void OnEnable()
		{
			ShowIcon();
		}

		#endregion

		#region Private Methods

		private void ShowIcon()
		{
			StartCoroutine(LoadSpriteRoutine());
			SetPrestige();
		}

		private void SetPrestige()
		{
			// The prestige label is optional, and a prefab without one simply skips the text.
			if (prestigeLabel != null)
			{
				// A prestige of 50 is shown as "+ 50".
				prestigeLabel.text = "+ " + IsoItemConfig.prestige;
			}
		}

		private IEnumerator LoadSpriteRoutine()
		{
			// Requests the sprite pair for the item id with 0 as the second argument, and the icon
			// is set only after the load completes.
			Wooroutine<SpritePair> spritesLoader = isoLoaderService.LoadSpritePair(IsoItemConfig.id, 0);
			yield return spritesLoader;
			icon.SetSpritePair(spritesLoader.ReturnValue, iconFirstFrame);
		}

		private IsoItemConfig GetIsoItemConfig(string id)
		{
			return configService.Get<IsoItemConfigDict>()[id];
		}

		#endregion
	}
}
