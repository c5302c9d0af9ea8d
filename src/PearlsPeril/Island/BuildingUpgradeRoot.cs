/*
 * Upgrade popup for an iso item. Show activates the panel at alpha 0, then a coroutine fills the
 * material panels, state info, labels, buttons and previews, and reveals the canvas only once the
 * preview sprites have loaded. The chosen item is held in isoItem, which the price properties and
 * every setup step read, so Show must run before them. Players either upgrade directly when they
 * can afford the price or buy all missing materials with cash, possibly discounted. Buying a
 * single material reruns Show to refresh, and both upgrade paths run the StartIsoItemUpgrade
 * command and then close.
 */
using System.Collections;
using DG.Tweening;
using PearlsPeril.GameState;
using PearlsPeril.Island.IsoItems;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using Shared.Scripts.UI;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
	public class BuildingUpgradeRoot : ABaseSceneRoot
	{
		[Inject]
		public IResourceManager resourceManager;
		[Inject]
		public ILocalizationService localizationService;
		[Inject]
		public TrackingService trackingService;
		[Inject]
		public IIsoLoaderService isoLoader;
		[Inject]
		public IContext context;

		[SerializeField] private CanvasGroup parentCanvasGroup = null;
		[SerializeField] private Sprite spriteConstruction = null;
		[SerializeField] private PanelMaterial[] materials = null;
		[SerializeField] private Button buttonClose = null;
		[SerializeField] private Button backgroundButtonClose = null;
		[SerializeField] private TMP_Text labelName = null;
		[SerializeField] private TMP_Text labelPrestige = null;
		[SerializeField] private TMP_Text labelTime = null;

		[SerializeField] private PanelStateInfo nextStateInfo = null;
		[SerializeField] private PanelStateInfo currentStateInfo = null;

		[SerializeField] private TMP_Text labelBuyAll = null;
		[SerializeField] private TMP_Text labelUpgradeButton = null;
		[SerializeField] private Button buttonBuyAll = null;
		[SerializeField] private Button buttonUpgrade = null;
		[SerializeField] private Image previewCurrent = null;
		[SerializeField] private Image previewCurrentFrame = null;
		[SerializeField] private Image previewNext = null;
		[SerializeField] private Image previewNextFrame = null;
		[SerializeField] private TMP_Text labelTitle = null;

		[SerializeField] private GameObject bestOffer;

		private IsoItem isoItem;

		/// <summary>
		/// Level -1 is the under-construction state in this class, so construction looks up the
		/// price for level 0.
		/// </summary>
		private Price UpgradePrice { get { return isoItem.Config.GetUpgradePrice(isoItem.Level + 1); } }
		private bool CanUpgrade { get { return resourceManager.CheckPrice((UpgradePrice)); } }

		private void Start()
		{
			buttonClose.onClick.AddListener(Close);
			backgroundButtonClose.onClick.AddListener(Close);
			buttonBuyAll.onClick.AddListener(HandleButtonBuyAll);
			buttonUpgrade.onClick.AddListener(HandleButtonUpgrade);

			foreach (PanelMaterial item in materials)
			{
				item.ResourceBought += HandleResourceBought;
			}

			// The panel starts hidden and inactive and appears only through Show.
			parentCanvasGroup.alpha = 0;
			gameObject.SetActive(false);
		}

		private void Close()
		{
			// After clearing, UpgradePrice and the setup methods must not run until Show sets the
			// item again.
			isoItem = null;
			parentCanvasGroup.alpha = 0;
			gameObject.SetActive(false);
		}

		private void HandleButtonUpgrade()
		{
			StartIsoItemUpgrade(false);
		}

		private void HandleButtonBuyAll()
		{
			Resource[] resources = UpgradePrice.Resources;
			// The discount applies only when at least two material types are missing, matching
			// what SetupButton displayed.
			int discount = ShouldOfferDiscountPrice() ? isoItem.Config.discount : 0;
			// The cash amount is computed before buying, so the tracked value is taken before the
			// purchase changes what is missing.
			int upgradePrice = resourceManager.CalcCashToBuyMissingMaterials(resources, discount);
			var trackingSource = TrackingSource.FROM_UPGRADE;
			if(resourceManager.BuyMissingMaterials(resources, gameObject, trackingSource, discount, true))
			{
				// Example: level 2 tracks as material_upgrade2, and level -1 tracks as
				// material_construction.
				string itemGroup = isoItem.Level != -1 ? "material_upgrade" + isoItem.Level : "material_construction";
				trackingService.TrackPurchase(itemGroup, "cash", "material", isoItem.Config.id, isoItem.Config.category, upgradePrice.ToString());
				// True tells the upgrade command that the materials were bought with cash.
				StartIsoItemUpgrade(true);
			}
		}

		private void StartIsoItemUpgrade(bool didBuyMissingMaterials)
		{
			context.Get<StartIsoItemUpgrade>().Execute(isoItem, didBuyMissingMaterials);
			Close();
		}

		public void Show(IsoItem isoItem)
		{
			if (isoItem == null)
			{
				Close();
				return;
			}

			// Alpha 0 keeps the panel invisible while the coroutine fills it, and the object must
			// be active for StartCoroutine to run.
			parentCanvasGroup.alpha = 0;
			gameObject.SetActive(true);
			StartCoroutine(ShowRoutine(isoItem));
		}

		private IEnumerator ShowRoutine(IsoItem isoItem)
		{
			// The item is stored here, before any setup step reads it.
			this.isoItem = isoItem;

			SetupMaterials();
			SetupStateInfo();
			SetupLabels();
			SetupButton();
			// Waiting on preview loading keeps the canvas hidden until both previews are set.
			yield return SetupPreviews();

			parentCanvasGroup.alpha = 1;
		}

		private void SetupMaterials()
		{
			Resource[] resources = UpgradePrice.Resources;
			// Example: with 3 resources and 5 panels, panels 0 to 2 each show a resource and
			// panels 3 and 4 are hidden.
			for (int i = 0; i < materials.Length; ++i)
			{
				materials[i].gameObject.SetActive(i < resources.Length);
				if (i < resources.Length)
				{
					Resource res = resources[i];
					materials[i].Show(res, resourceManager.GetNumAvailableResources(res), resourceManager.CalcCashToBuyMissingMaterial(res));
				}
			}
		}

		private void SetupStateInfo()
		{
			// if state is under construction, show different info
			string bottomLabelOverride = isoItem.Level != -1 ? null : "popup.buildings.upgrade.construction_state";
			currentStateInfo.Show(isoItem, isoItem.Level, bottomLabelOverride);

			// The next state shows the completion label only for a building under construction;
			// otherwise it shows the regular level view.
			bottomLabelOverride = isoItem.Level != -1 || !isoItem.IsBuilding ? null : "popup.buildings.upgrade.complete_state";
			nextStateInfo.Show(isoItem, isoItem.Level + 1, bottomLabelOverride);
		}

		private void SetupLabels()
		{
			labelPrestige.text = "+" + isoItem.Config.GetPrestigeDeltaToNextLevel(isoItem.Level + 1);
			labelTitle.text = GetUpgradeButtonText();
			// complete_timer is divided by 1000, which treats it as milliseconds; integer division
			// truncates, so 90500 gives a 90-second span.
			int t = isoItem.Config.complete_timer / 1000;
			System.TimeSpan ts = new System.TimeSpan(0, 0, t);
			labelTime.text = ts.ToInfoBubbleString(localizationService.LocalizedTimeUnitsDictionary);
			labelName.text = localizationService.GetIsoItemName(isoItem.Config.id);
		}

		private void SetupButton()
		{
			// Exactly one of the upgrade and buy-all buttons is active, depending on whether the
			// price is affordable.
			bool canBuild = CanUpgrade;
			buttonUpgrade.gameObject.SetActive(canBuild);
			buttonBuyAll.gameObject.SetActive(!canBuild);
			labelUpgradeButton.text = GetUpgradeButtonText();
			// This must run after SetupMaterials, because it counts the missing amounts the
			// material panels were just given.
			bool showDiscountPrice = ShouldOfferDiscountPrice();
			bestOffer.SetActive(showDiscountPrice);
			int discount = showDiscountPrice ? isoItem.Config.discount : 0;
			int cost = GetTotalCashNeeded(discount);
			labelBuyAll.text = localizationService.GetText("button.buy_all", new LocaParam("amount", cost));
		}

		private IEnumerator SetupPreviews()
		{
			previewCurrentFrame.gameObject.SetActive(false);
			previewNextFrame.gameObject.SetActive(false);

			int currentLevel = isoItem.Level;
			var currentSprites = isoLoader.GetPreviewSprites(isoItem.Config, currentLevel);
			yield return currentSprites;
			// A negative level shows the fixed construction sprite instead of the loaded pair.
			if (isoItem.Level >= 0)
				previewCurrent.SetSpritePair(currentSprites.ReturnValue, previewCurrentFrame);
			else
				previewCurrent.SetSprite(spriteConstruction);

			int nextLevel = isoItem.Level + 1;
			var nextSprites = isoLoader.GetPreviewSprites(isoItem.Config, nextLevel);
			yield return nextSprites;
			previewNext.SetSpritePair(nextSprites.ReturnValue, previewNextFrame);
		}

		private string GetUpgradeButtonText()
		{
			return isoItem.Level != -1
				? localizationService.GetText("popup.buildings.upgrade.upgrade")
				: localizationService.GetText("popup.inventory.iso_select")
				;
		}

		private int GetTotalCashNeeded(int discount = 0)
		{
			return resourceManager.CalcCashToBuyMissingMaterials(UpgradePrice.Resources, discount);
		}

		private void HandleResourceBought(Resource res)
		{
			// After a successful single purchase, Show reruns with the same item to refresh
			// counts, buttons and the discount.
			if (resourceManager.BuyMissingMaterial(res, gameObject, TrackingSource.FROM_UPGRADE))
			{
				Show(isoItem);
			}
		}

		/// <summary>
		/// Counts material panels missing at least one unit. Example: missing amounts 0, 3 and 1
		/// give two types, so the discount is offered.
		/// </summary>
		private bool ShouldOfferDiscountPrice()
		{
			int missingTypes = 0;

			foreach (PanelMaterial panel in materials)
			{
				if (panel.MissingAmountOfMaterial >= 1)
					missingTypes++;
			}

			return missingTypes >= 2;
		}

		protected override void OnEnable()
		{
			// The back button closes the popup only while the popup is enabled.
			onBackButtonSignal.AddListener(HandleBackButton);
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			onBackButtonSignal.RemoveListener(HandleBackButton);
			base.OnDisable();
		}

		private void HandleBackButton()
		{
			Close();
		}
	}
}
