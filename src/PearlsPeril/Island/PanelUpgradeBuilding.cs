/*
 * Shows what an iso item needs to reach its next level and lets the player upgrade it, buy every
 * missing material, or buy one material. Show reads the upgrade price for Level + 1 and uses it to
 * fill the material slots, state panels, buttons, previews and labels. The item field is the state
 * shared by all handlers: Show sets it and Close clears it, so each handler needs Show to have run
 * first. Each upgrade path calls IsoItemManager.Upgrade, then raises UpgradeStarted and closes the
 * panel.
 */
using PearlsPeril.GameState;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using System;
using System.Collections;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;

namespace PearlsPeril.Island
{
	public class PanelUpgradeBuilding : ContextBehaviour
	{
		/// <summary>
		/// The empty delegate default lets StartUpgrade raise the event without a null check.
		/// </summary>
		public event Action<IsoItem> UpgradeStarted = delegate {};

		[SerializeField] private Sprite spriteConstruction;

		[SerializeField] private PanelMaterial[] materials;

		[SerializeField] private Button buttonClose;
		[SerializeField] private Button backgroundButtonClose;

		[SerializeField] private TextMeshProUGUI labelName;
		[SerializeField] private TextMeshProUGUI labelPrestige;
		[SerializeField] private TextMeshProUGUI labelTime;

		[SerializeField] private PanelStateInfo nextStateInfo;
		[SerializeField] private PanelStateInfo currentStateInfo;

		[SerializeField] private TextMeshProUGUI labelBuyAll;
		[SerializeField] private TextMeshProUGUI labelUpgradeButton;

		[SerializeField] private Button buttonBuyAll;
		[SerializeField] private Button buttonUpgrade;

		[SerializeField] private Image previewCurrent;
		[SerializeField] private Image previewNext;

		[SerializeField] private TextMeshProUGUI labelTitle;

		[SerializeField] private GameObject bestOffer;

		private IsoItem item;

		/// <summary>
		/// Always the price of the next level, so an item at Level -1 gets the price for level 0.
		/// </summary>
		private GameState.Price Price {
			get {
				return item.Config.GetUpgradePrice(item.Level + 1);
			}
		}

		private int GetTotalCashNeeded(int discount = 0)
		{
			return ResourceManager.CalcCashToBuyMissingMaterials(Price.Resources, discount);
		}

		/// <summary>
		/// Resources are checked again on each read, so SetupButton evaluates this twice.
		/// </summary>
		protected bool CanUpgrade {
			get {
				return ResourceManager.CheckPrice(Price);
			}
		}

		private ResourceManager ResourceManager {
			get { return Context.Get<ResourceManager>(); }
		}

		private LocalizationService LocalizationService {
			get { return Context.Get<LocalizationService>(); }
		}

		private IsoItemManager IsoItemManager {
			get { return Context.Get<IsoItemManager>();}
		}

		private TrackingService TrackingService {
			get { return Context.Get<TrackingService>();}
		}

		private void Awake()
		{
			// Keeps the panel hidden until Show activates it.
			gameObject.SetActive(false);
		}

		private void Start()
		{
			buttonClose.onClick.AddListener(Close);
			backgroundButtonClose.onClick.AddListener(Close);
			buttonBuyAll.onClick.AddListener(HandleButtonBuyAll);
			buttonUpgrade.onClick.AddListener(HandleButtonUpgrade);
			foreach (var panelMaterial in materials)
			{
				panelMaterial.ResourceBought += HandleResourceBought;
			}
		}

		public void HandleBackButton()
		{
			Close();
		}

		private void HandleButtonUpgrade()
		{
			IsoItemManager.Upgrade(item);
			StartUpgrade();
		}

		private void StartUpgrade()
		{
			UpgradeStarted(item);
			Close();
		}

		/// <summary>
		/// The path depends on how many active slots lack their material. With more than one, it
		/// buys with the config discount and upgrades with the extra true flag. With zero or one,
		/// it buys with discount 0 and the trailing true flag, then upgrades plainly. Level 2 is
		/// tracked as "material_upgrade2" and Level -1 as "material_construction".
		/// </summary>
		private void HandleButtonBuyAll()
		{
			var price = item.Config.GetUpgradePrice(item.Level + 1);
			if (GetNumMissingMaterials() > 1)
			{
				// Calculated without a discount argument; this amount is passed to TrackPurchase.
				var neededCash = ResourceManager.CalcCashToBuyMissingMaterials(price.Resources);
				if (ResourceManager.BuyMissingMaterials(price.Resources, gameObject, TrackingSource.FROM_UPGRADE, item.Config.discount))
				{
					var materialType = item.Level == -1 ? "material_construction" : "material_upgrade" + item.Level;
					TrackingService.TrackPurchase(materialType, "cash", "material", item.Config.id, item.Config.category, neededCash.ToString());
					IsoItemManager.Upgrade(item, true);
					StartUpgrade();
				}
			}
			else if (ResourceManager.BuyMissingMaterials(price.Resources, gameObject, TrackingSource.FROM_UPGRADE, 0, true)) {
				IsoItemManager.Upgrade(item);
				StartUpgrade();
			}
		}

		public void Show(IsoItem item)
		{
			// The object is activated before StartCoroutine runs, because Unity cannot start a
			// coroutine on an inactive object. The item field is also set before SetupButton and
			// SetupPreviews, which read the field.
			gameObject.SetActive(true);
			this.item = item;

			SetupMaterials(item);
			SetupStateInfo(item);
			SetupButton();
			StartCoroutine(SetupPreviews());
			labelPrestige.text = "+" + item.Config.GetPrestigeDeltaToNextLevel(item.Level + 1);
			labelTitle.text = GetUpgradeButtonText();

			// Integer division drops the milliseconds, so 90500 becomes 90 seconds.
			var totalSeconds = item.Config.complete_timer / 1000;
			labelTime.text = new TimeSpan(0,0,totalSeconds).ToInfoBubbleString(LocalizationService.LocalizedTimeUnitsDictionary);
			labelName.text = LocalizationService.GetIsoItemName(item.Config.id);
		}

		private string GetUpgradeButtonText()
		{
			return item.Level == -1 ? LocalizationService.GetText("popup.inventory.iso_select") : LocalizationService.GetText("popup.buildings.upgrade.upgrade");
		}

		private void Close()
		{
			// Any handler running after this sees a null item.
			item = null;
			gameObject.SetActive(false);
		}

		private IEnumerator SetupPreviews()
		{
			var isoLoader = Context.Get<IsoLoaderService>();

			previewNext.gameObject.SetActive(false);
			// Both loads start before either is awaited, so they run together.
			Wooroutine<Sprite> currentSprite = isoLoader.GetPreviewSprite(item.Config, item.Level);
			Wooroutine<Sprite> nextSprite = isoLoader.GetPreviewSprite(item.Config, item.Level + 1);
			yield return currentSprite;
			// A negative level shows the construction sprite, not the loaded one.
			previewCurrent.SetSprite((item.Level < 0) ? spriteConstruction : currentSprite.ReturnValue);
			previewNext.gameObject.SetActive(true);
			// Shows the construction sprite as a placeholder until the next-level sprite arrives.
			previewNext.SetSprite(spriteConstruction);
			yield return nextSprite;
			previewNext.SetSprite(nextSprite.ReturnValue);
		}

		private void SetupButton()
		{
			// Exactly one of the upgrade and buy-all buttons is visible.
			buttonUpgrade.gameObject.SetActive(CanUpgrade);
			labelUpgradeButton.text = GetUpgradeButtonText();

			buttonBuyAll.gameObject.SetActive(!CanUpgrade);
			labelBuyAll.text = LocalizationService.GetText("button.buy_all", new LocaParam("amount", GetTotalCashNeeded(item.Config.discount)));
			// With a single missing material, the label shows the undiscounted cost, which matches
			// the discount 0 used by HandleButtonBuyAll's single-material path.
			if(GetNumMissingMaterials() == 1)
			{
				bestOffer.SetActive(false);
				labelBuyAll.text = LocalizationService.GetText("button.buy_all", new LocaParam("amount", GetTotalCashNeeded()));
			}
		}

		private void SetupStateInfo(IsoItem item) {
			var title = item.Level == -1 ? "popup.buildings.upgrade.construction_state" : null;
			currentStateInfo.Show(item, item.Level, title);
			// Only a building at Level -1 gets the complete-state title; every other case passes
			// null.
			title = item.Level == -1 && item.IsBuilding() ? "popup.buildings.upgrade.complete_state" : null;
			nextStateInfo.Show(item, item.Level + 1, title);
		}

		private void SetupMaterials(IsoItem item) {
			var price = item.Config.GetUpgradePrice(item.Level + 1);
			for (var index = 0; index < materials.Length; index++) {
				// Slots beyond the number of price resources are hidden. With 4 slots and 2
				// resources, slots 2 and 3 are hidden.
				materials[index].gameObject.SetActive(index < price.Resources.Length);
				if (index >= price.Resources.Length) {
					continue;
				}
				var resource = price.Resources[index];
				materials[index].Show(resource, ResourceManager.GetNumAvailableResources(resource), ResourceManager.CalcCashToBuyMissingMaterial(resource));
			}
		}

		private void HandleResourceBought(Resource res)
		{
			// After a successful purchase, Show runs again with the same item to refresh counts
			// and buttons.
			if(ResourceManager.BuyMissingMaterial(res, gameObject, TrackingSource.FROM_UPGRADE, false, true))
			{
				Show(item);
			}
		}

		private int GetNumMissingMaterials()
		{
			var numMissingMaterials = 0;
			foreach (var panelMaterial in materials)
			{
				// Hidden slots are skipped, so this count is only correct after SetupMaterials has
				// run.
				if (panelMaterial.isActiveAndEnabled && !panelMaterial.IsMaterialAvailable)
				{
					numMissingMaterials++;
				}
			}
			return numMissingMaterials;
		}
	}
}
