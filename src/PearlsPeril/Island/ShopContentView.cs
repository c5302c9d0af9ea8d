/*
 * Supplies the shop's table view with one recycled cell per item config in the selected category.
 * ShowRoutine shows a spinner, filters and sorts the configs, reloads the table and snaps to the
 * last item the player can buy. Cells are created only when the table has none to reuse, and each
 * cell's buy button reports back to the parent IslandShopRoot. Filling a cell also removes that
 * item's id from ShopUnlockService's list of new ids.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using static PearlsPeril.Shared.PPAdapters;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.UI;

namespace PearlsPeril.Island
{
	public class ShopContentView : ContextBehaviour, ITableViewDataSource
	{
		[SerializeField]
		private ShopItemView smallDeviceItemView;

		[SerializeField]
		private ShopItemView largeDeviceItemView;

		[SerializeField]
		private EasySnapper snapper;

		[SerializeField]
		private GameObject prefabSpinner;

		[SerializeField]
		private TableView tableView;

		[Inject]
		public IResourceManager resourceManager;

		[Inject]
		public IIsoItemManager isoItemManager;

		[Inject]
		public ShopUnlockService shopUnlockService;

		[Inject]
		public IConfigService configService;

		[Inject]
		public IGameStateService gameStateService;

		[Inject]
		public IIsoLoaderService isoLoaderService;

		private IsoItemConfig[] itemsToShow;

		/// <summary>
		/// Counts the cells created so far, and is used only to give each new cell a unique name.
		/// </summary>
		private int numInstancesCreated;

		private void Awake()
		{
			// This view registers itself as the table's data source and injects its own
			// dependencies when it wakes.
			tableView.DataSource = this;
			ContextBehaviour.Context.Inject(this);
		}

		public Coroutine Show(string category)
		{
			return StartCoroutine(ShowRoutine(category));
		}

		public int GetNumberOfCellsForTableView()
		{
			return itemsToShow.Length;
		}

		//unused in this table view
		public LayoutElement GetLayoutElementForIndex(int index)
		{
			return null;
		}

		public ATableViewDataCell GetCellForIndex(int index)
		{
			// Reused cells keep their buy button listener, which is added only once when a cell is
			// created.
			var cell = tableView.GetReusableCell(SHOP_ITEM_REUSE_ID) as ShopItemView;

			if (!cell)
			{
				// The large or small prefab is chosen by device size.
				var itemView = Device.IsLargeDevice() ? largeDeviceItemView : smallDeviceItemView;

				cell = Instantiate(itemView);
				cell.name = string.Format("ShopItems_{0}", ++numInstancesCreated);
				cell.reusableId = SHOP_ITEM_REUSE_ID;

				RegisterView(cell);
			}

			SetupCell(cell, index);

			return cell;
		}

		private void SetupCell(ShopItemView cell, int index)
		{
			var config = itemsToShow[index];
			var enabled = true;

			if (config.IsBuilding)
			{
				// A building the player already owns is shown with its buy button disabled.
				enabled = !isoItemManager.HasItem(config.IdAsInt);
			}

			cell.Show(config, GetSprites(config), enabled);

			// This runs after cell.Show has checked for a notification, so a new item shows its
			// badge this time and loses it the next time the cell is set up.
			UpdateUnlockService(config.id);
		}

		private void UpdateUnlockService(string itemId)
		{
			shopUnlockService.RemoveId(itemId);
		}

		private IEnumerator ShowRoutine(string category)
		{
			var preloader = ShowPreloader();

			itemsToShow = GetItemsToShow(category);
			// itemsToShow is set before the reload, because the reload asks for the cell count and
			// the cells.
			yield return StartCoroutine(tableView.ReloadRoutine());

			snapper.Snap(GetIndexToSnap());

			Destroy(preloader);
		}

		public void UpdateTable()
		{
			tableView.UpdateTable();
		}

		private GameObject ShowPreloader()
		{
			var preloader = Instantiate(prefabSpinner);
			// The spinner is parented to this view's parent and centred there.
			preloader.transform.SetParent(transform.parent, false);
			preloader.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
			return preloader;
		}

		public IsoItemConfig[] GetItemsToShow(string category)
		{
			var allConfigs = configService.Get<IsoItemConfigDict>();

			IEnumerable<IsoItemConfig> itemsToShow;

            if (category == "seasonal")
            {
                // The seasonal tab lists configs whose shop_category is "featured".
                itemsToShow = allConfigs.Where(
                        c => c.Value.shop_category == "featured")
                    .Select(kvp => kvp.Value);
            }
            else
            {
                // Other tabs list configs whose category matches and whose shop_category is null.
                itemsToShow = allConfigs.Where(
                        c => c.Value.category == category &&
                             c.Value.shop_category == null)
                    .Select(kvp => kvp.Value);
            }

			// The configs are sorted by ascending badge lock, cheapest unlock first.
			itemsToShow = itemsToShow.OrderBy(it => it.badge_lock);

			return itemsToShow.ToArray();
		}

		/// <summary>
		/// Returns the last index that is enabled and whose badge lock does not exceed the player's
		/// badges. For example, with 5 badges and locks [0, 3, 8], the result is 1. It returns 0
		/// when nothing matches.
		/// </summary>
		private int GetIndexToSnap()
		{
			var currentBadges = resourceManager.Badges;
			var indexToSnap = 0;
			for (var i = 0; i < itemsToShow.Length; i++)
			{
				var config = itemsToShow[i];
				var enabled = true;

				if (config.IsBuilding)
				{
					enabled = !isoItemManager.HasItem(config.IdAsInt);
				}

				if (enabled && config.badge_lock <= currentBadges)
				{
					indexToSnap = i;
				}
			}

			return indexToSnap;
		}

		private SpritePair GetSprites(IsoItemConfig config)
		{
			return isoLoaderService.GetSpritePair(config.id, 0);
		}

		private void RegisterView(ShopItemView itemView)
		{
			// The lambda captures the view, and the click handler reads view.Config when the
			// button is clicked, so a reused cell always buys the item it currently shows.
			itemView.buyButton.onClick.AddListener(() => HandleButtonClicked(itemView));
		}

		private void HandleButtonClicked(ShopItemView view)
		{
			GetComponentInParent<IslandShopRoot>().OnItemSelectedForPlacement(view.Config);
		}

		#region constants

		private const string SHOP_ITEM_REUSE_ID = "shop_item";

		#endregion
	}
}
