/*
 * Shows one shop entry: name, remaining badges, prestige, price, build timer, notification badge
 * and the lock, active or collected state. Show is called again each time a cell is reused.
 * Because of that, every step resets the panels and the button state it controls. Steps then run
 * in a set order, with later steps overriding earlier ones: the badge check sets whether the
 * button can be clicked, owned buildings hide the button, and a false enabled disables it last.
 */
using System;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.UI;
using Shared.Scripts.UI;

namespace PearlsPeril.Island
{
	public class ShopItemView : ATableViewDataCell
	{
		public Button buyButton;

		[SerializeField]
		private TextMeshProUGUI labelName;

		[SerializeField]
		private TextMeshProUGUI labelBadges;

		[SerializeField]
		private TextMeshProUGUI labelCost;

		[SerializeField]
		private TextMeshProUGUI labelPrestige;

		[SerializeField]
		private TextMeshProUGUI labelTimer;

		[SerializeField]
		private Image image;

		[SerializeField]
		private Image animationFrameImage;

		[SerializeField]
		private GameObject panelLocked;

		[SerializeField]
		private GameObject panelActive;

		[SerializeField]
		private GameObject panelCollected;

		[SerializeField]
		private GameObject panelTimer;

		[SerializeField]
		private GameObject imageNotification;

		[SerializeField]
		private Image iconCash;

		[SerializeField]
		private Image iconCoins;

		public IsoItemConfig Config { get; private set; }

		/// <summary>
		/// Services are looked up from the context on each access instead of being injected into
		/// the cell.
		/// </summary>
		private IResourceManager ResourceManager
		{
			get { return ContextBehaviour.Context.Get<IResourceManager>(); }
		}

		private ILocalizationService LocalizationService
		{
			get { return ContextBehaviour.Context.Get<ILocalizationService>(); }
		}

		public void Show(IsoItemConfig config, SpritePair sprites, bool enabled)
		{
			Config = config;

			labelName.text = LocalizationService.GetIsoItemName(Config.id);
			labelBadges.text = LocalizationService.GetText("popup.ios.scene_browser.prestige_left",
				new LocaParam("amount", Config.badge_lock - ResourceManager.Badges));

			labelPrestige.text = "+" + Config.GetPrestigeForLevel(0);

			image.SetSpritePair(sprites, animationFrameImage);
			SetPrice(Config);
			CheckBadgeLock();
			CheckIfAlreadyExists();
			CheckForNotification();
			SetupTimerDisplay();

			if (!enabled)
				buyButton.interactable = false;
		}

		private void SetPrice(IsoItemConfig config)
		{
			var price = config.GetPrice();
			// Only the first resource of the price is shown; any amount of zero or less is shown
			// as free.
			var costAmount = price.Resources[0].Amount;

			if (costAmount <= 0)
			{
				labelCost.text = LocalizationService.GetText("popup.shop.free");
			}
			else
			{
				labelCost.text = costAmount.ToString();
			}

			// The cash and coin icons follow the config's own cash and coins values, not the
			// displayed price.
			iconCash.gameObject.SetActive(config.cash > 0);
			iconCoins.gameObject.SetActive(config.coins > 0);
		}

		private void SetupTimerDisplay()
		{
			if (Config.complete_timer > 0)
			{
				panelTimer.SetActive(true);
				labelTimer.text =
					TimeSpan.FromMilliseconds(Config.complete_timer)
						.ToInfoBubbleString(LocalizationService.LocalizedTimeUnitsDictionary);
			}
			else
			{
				panelTimer.SetActive(false);
			}
		}

		private void CheckForNotification()
		{
			var unlockService = ContextBehaviour.Context.Get<ShopUnlockService>();
			imageNotification.SetActive(unlockService.NeedsNotification(Config));
		}

		private void CheckBadgeLock()
		{
			var hasPrestige = ResourceManager.CheckPrice(new Price(Resource.Badges(Config.badge_lock)));
			panelLocked.SetActive(!hasPrestige);
			panelActive.SetActive(hasPrestige);
			SetImageColor(hasPrestige);

			// Sets the button every time, which undoes a disabled state left over from the cell's
			// earlier use.
			buyButton.interactable = hasPrestige;
		}

		private void SetImageColor(bool isAvailable)
		{
			var color = Color.white;
			// Locked items are drawn at 40% opacity.
			if (!isAvailable)
				color.a = 0.4f;

			image.color = color;
			animationFrameImage.color = color;
		}

		private void CheckIfAlreadyExists()
		{
			// The button and the collected panel are reset first, because a reused cell may have
			// hidden or shown them for another item.
			buyButton.gameObject.SetActive(true);

			panelCollected.SetActive(false);

			var price = new Price(Resource.Badges(Config.badge_lock));

			var hasPrestige = ResourceManager.CheckPrice(price);

			if (Config.IsBuilding)
			{
				var isoItemManager = ContextBehaviour.Context.Get<IIsoItemManager>();
				var hasItem = isoItemManager.HasItem(Config.IdAsInt);
				var hasItemInStorage = isoItemManager.HasBuildingStored(Config.IdAsInt);

				// A building counts as collected when it is placed or stored; then the active
				// panel is hidden even if the player has the badges.
				panelCollected.SetActive(hasItem || hasItemInStorage);
				panelActive.SetActive(panelCollected.activeSelf == false && hasPrestige);

				if (hasItem || hasItemInStorage)
				{
					buyButton.gameObject.SetActive(false);
				}
			}
		}
	}
}
