/*
 * Popup that shows one rewarded iso item by name and preview image. Claiming it sends the player
 * to the rewardables inventory tab.
 */
using JetBrains.Annotations;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using Shared.Scripts.UI;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.Island
{
	public class RewardableIsoItemUIRoot : ABaseSceneRoot 
	{
		[SerializeField]
		Button claimButton;

		[SerializeField]
		Image preview;

		[SerializeField]
		Image previewAnimation;

		[SerializeField]
		TMP_Text nameLabel;

		[Inject, UsedImplicitly]
		public IPlayerPrefsService playerPrefsService;

		[Inject, UsedImplicitly]
		public IConfigService configService;

		[Inject, UsedImplicitly]
		public ILocalizationService localizationService;

		[Inject, UsedImplicitly]
		public IIsoLoaderService isoLoaderService;

		void Start()
		{
			claimButton.onClick.AddListener(ClaimButtonClicked);
		}

		/// <summary>
		/// Marks the item's popup as seen before filling the view. This is what stops the
		/// rewardable item trigger from choosing this id again.
		/// </summary>
		public void Show(string itemId)
		{
			preview.gameObject.SetActive(false);

			// The indexer assignment adds the id when it is missing and otherwise overwrites its
			// flag.
			playerPrefsService.Save(
                data => data.playerData.rewardedIsoItemsPopupSeen[itemId] = true
			);

			nameLabel.text = localizationService.GetText($"iso.items.{itemId}");

			var isoItemDict = configService.Get<IsoItemConfigDict>();
			IsoItemConfig item = isoItemDict[itemId];
			var spritePair = isoLoaderService.GetSpritePair(item.id, 0);
			preview.SetSpritePair(spritePair, previewAnimation);
		}

		void ClaimButtonClicked()
		{
			// Opens the inventory on the rewardables tab, then closes this popup.
			ContextBehaviour.Context.Get<OpenInventory>().Execute(InventoryTabType.Rewardables);
			CloseView();
		}

		protected override void OnEnable()
		{
			// The back button acts like Claim, so it also opens the inventory.
			onBackButtonSignal.AddListener(ClaimButtonClicked);
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			onBackButtonSignal.RemoveListener(ClaimButtonClicked);
			base.OnDisable();
		}
	}
}
