/*
 * Panel for the currency shop, with the categories "cash", "coins" and "dailydeal" chosen by
 * toggles whose GameObject names match those keys. Show opens a category: it hides the view that
 * was open, records the tracking source and blocks input. With payments enabled it then subscribes
 * to transaction results and shows the category's content view; with payments disabled it shows
 * the login panel instead. Toggle changes switch categories through HandleCategoryToggleChanged.
 * Transaction results go to the active content view and are removed from the IAP model. Disabling
 * the panel hides and cleans up the views and drops the listeners, and open and close events are
 * tracked per category unless the source is FROM_UNKOWN.
 */
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.AdventureClubs;
using PearlsPeril.DailyDeals;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Shop
{
	public class CurrencyShopUIRoot : Island.AShopPanel
	{
		/// <summary>
		/// Pair of tracking event names, one sent when a category opens and one when it closes.
		/// </summary>
		private class ShopTrackingKeys
		{
			public ShopTrackingKeys(string open, string close)
			{
				Open = open;
				Close = close;
			}

			public string Open { get; private set; }

			public string Close { get; private set; }
		}

		[Inject]
		public IIAPModel iapModel;

		[Inject]
		public IIAPController iapController;

		[Inject]
		public TrackingService trackingService;

		[Inject]
		public IDailyDealController dailyDealController;

		[Inject]
		public IDailyDealModel dailyDealModel;

		[SerializeField]
		private Button closeButton;

		[SerializeField]
		private CurrencyShopContentView shopContentView;

		[SerializeField]
		private DailyDealShopContentView dailyDealContentView;

		[SerializeField]
		private RectTransform googleLoginPanel;

		[SerializeField]
		private GameObject backgroundBlocker;

		[SerializeField]
		private BlockingPanel blockingPanel;

		/// <summary>
		/// Key of the open category; null or empty means none is open. It must be a key of
		/// shopContentViewMapping whenever ShopContentView is read, or the dictionary indexer
		/// throws.
		/// </summary>
		private string shopCategory;

		/// <summary>
		/// Filled in Start; "coins" and "cash" map to the same view, so that view appears twice
		/// among the values.
		/// </summary>
		private readonly Dictionary<string, ICurrencyShopContentView> shopContentViewMapping = new Dictionary<string, ICurrencyShopContentView>();

		private readonly Dictionary<string, ShopTrackingKeys> currencyTrackingKeys = new Dictionary<string, ShopTrackingKeys>
		{
			{ "cash", new ShopTrackingKeys("payment_details__open_shop_cash", "payment_details__close_shop_cash") },
			{ "coins", new ShopTrackingKeys("payment_details__open_shop_coins", "payment_details__close_shop_coins") },
			{ "dailydeal", new ShopTrackingKeys("payment_details__open_shop_dd", "payment_details__close_shop_dd") }
		};

		private TrackingSource paymentDetailsTrackingSource = TrackingSource.FROM_UNKOWN;

		private Toggle ToggleForCategory
		{
			get
			{
				// The comparison ignores case, so a toggle named "Coins" matches the category
				// "coins".
				return toggles.FirstOrDefault(t => t.gameObject.name.EqualsIgnoreCase(shopCategory));
			}
		}

		private ICurrencyShopContentView ShopContentView
		{
			get
			{
				return shopContentViewMapping[shopCategory];
			}
		}

		protected override void Start()
		{
			base.Start();
			toggleGroup.AddChangedListener(HandleCategoryToggleChanged);
			closeButton.onClick.AddListener(Deactivate);
			shopContentViewMapping["coins"] = shopContentView;
			shopContentViewMapping["cash"] = shopContentView;
			shopContentViewMapping["dailydeal"] = dailyDealContentView;
		}

		public void Show(string category, TrackingSource trackingSource)
		{
			// Reopening the category already shown does nothing, so no second open event is
			// tracked.
			if(shopCategory == category)
			{
				return;
			}

			// This must run before shopCategory is replaced, because it finds the view to hide
			// through the old category.
			CloseOpenContentView();

			shopCategory = category;
			paymentDetailsTrackingSource = trackingSource;

			gameObject.SetActive(true);
			// Input stays blocked until ShowCategory shows content, until the payments-disabled
			// branch below unblocks it, or until a transaction result arrives.
			blockingPanel.BlockInteraction(true);

			if(!iapModel.PaymentsDisabled)
			{
				iapController.OnTransaction.AddListener(HandleTransactionResult);
				ShowCategory(shopCategory);
			}
			else
			{
				googleLoginPanel.gameObject.SetActive(true);
				blockingPanel.UnblockInteraction();
			}

			TrackOpenShop();
			ShowBackgroundBlockerIfNecessary();
		}

		protected override void OnEnable()
		{
			// The daily-deal toggle is checked now and again on every controller update, and it is
			// hidden while the deal status is Disabled.
			dailyDealController.OnUpdate.AddListener(RefreshDailyDealToggle);
			RefreshDailyDealToggle();
			onBackButtonSignal.AddListener(Deactivate);
			base.OnEnable();
		}

		private void RefreshDailyDealToggle()
		{
			Toggle ddToggle = toggles.FirstOrDefault(t => t.gameObject.name.EqualsIgnoreCase("dailydeal"));
			if(ddToggle != null)
			{
				DailyDealStatus status = dailyDealModel.DailyDeal.Status;
				ddToggle.gameObject.SetActive(status != DailyDealStatus.Disabled);
			}
		}

		protected override void OnDisable()
		{
			CloseOpenContentView();

			// Cleanup runs once per mapping entry, so the shared cash/coins view receives it
			// twice.
			foreach(var contentView in shopContentViewMapping.Values)
			{
				contentView.Cleanup();
			}

			dailyDealController.OnUpdate.RemoveListener(RefreshDailyDealToggle);
			// Removed in every case, including when Show took the payments-disabled branch and
			// never added the listener.
			iapController.OnTransaction.RemoveListener(HandleTransactionResult);
			onBackButtonSignal.RemoveListener(Deactivate);
			base.OnDisable();
		}

		private void CloseOpenContentView()
		{
			if(!string.IsNullOrEmpty(shopCategory))
			{
				ShopContentView.Hide();
				// Clearing the key lets a later Show of any category, even the same one, pass the
				// early-return check.
				shopCategory = string.Empty;
			}
		}

		private void ShowBackgroundBlockerIfNecessary()
		{
			AdventureClubsUIRoot clubShop = sceneManager.Get<AdventureClubsUIRoot>();
			// The backdrop is shown only while an AdventureClubsUIRoot scene root is present.
			backgroundBlocker.SetActive(clubShop != null);
		}

		private void HandleCategoryToggleChanged(Toggle toggle)
		{
			// The toggle's name is lowercased to form the category key, for example "Cash" becomes
			// "cash".
			string category = toggle.gameObject.name.ToLower();
			if(shopCategory != category)
			{
				CloseOpenContentView();
				ShowCategory(category);
			}
		}

		private void ShowCategory(string category)
		{
			// shopCategory is set before isOn. If switching the toggle on raises the group's
			// change event, HandleCategoryToggleChanged then sees the same category and returns
			// without acting.
			shopCategory = category;
			ToggleForCategory.isOn = true;

			// Content is shown only while the panel is active and payments are enabled; otherwise
			// the category is only selected.
			if(gameObject.activeInHierarchy && !iapModel.PaymentsDisabled)
			{
				ShopContentView.Show(shopCategory, paymentDetailsTrackingSource);
				blockingPanel.UnblockInteraction();
			}
		}

		private void HandleTransactionResult(TransactionResult result)
		{
			blockingPanel.UnblockInteraction();
			StartCoroutine(ShopContentView.ReceivedTransactionResult(result, this));
			// This removes the transaction from the model's resolved list, the same list
			// ResolvedTransactionToShowTrigger checks through HasResolvedTransactions.
			iapModel.RemoveResolvedTransaction(result);
		}

		public void Deactivate()
		{
			// Tracking happens before deactivation because OnDisable clears shopCategory, after
			// which no tracking keys would be found.
			TrackCloseShop();
			gameObject.SetActive(false);
		}

		private void TrackOpenShop()
		{
			if(paymentDetailsTrackingSource == TrackingSource.FROM_UNKOWN)
			{
				return;
			}

			ShopTrackingKeys trackingKeys = GetTrackingKeys(shopCategory);
			if(trackingKeys != null)
			{
				trackingService.TrackPaymentDetails(trackingKeys.Open, paymentDetailsTrackingSource);
			}
		}

		private void TrackCloseShop()
		{
			if(paymentDetailsTrackingSource == TrackingSource.FROM_UNKOWN)
			{
				return;
			}

			ShopTrackingKeys trackingKeys = GetTrackingKeys(shopCategory);
			if(trackingKeys != null)
			{
				trackingService.TrackPaymentDetails(trackingKeys.Close, paymentDetailsTrackingSource);
			}
		}

		private ShopTrackingKeys GetTrackingKeys(string category)
		{
			ShopTrackingKeys result;
			// TryGetValue leaves result null for a category without keys, including an empty one,
			// and callers then skip tracking.
			currencyTrackingKeys.TryGetValue(category, out result);

			return result;
		}
	}
}
