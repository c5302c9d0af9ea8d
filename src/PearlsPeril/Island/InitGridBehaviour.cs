/*
 * Builds the island grid once the isometric game data has been dispatched, then brings it to life
 * in a fixed order. InitRoutine waits for the data signal, loads the asset bundles for that data
 * and waits for the island UI root. It then synchronously fills the grid map with saved items,
 * blockers for inaccessible tiles, clouds over locked regions and locked monuments. Next it
 * applies saved states and contracts, creates views and info tooltips, and finally reports loading
 * as finished. Each later step looks items up in the grid map the earlier steps filled. The three
 * long loops spread their work over frames using a per-frame time budget.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.Island.IsoItems;
using PearlsPeril.Island.Regions;
using PearlsPeril.Island.Tooltip;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;

namespace PearlsPeril.Island
{
	public class InitGridBehaviour : ContextBehaviour
	{
		/// <summary>
		/// Per-frame work budget in seconds, about 1/60 s, used by the time-sliced loops below.
		/// </summary>
		private const float COMPUTATION_TIME_PER_FRAME = 0.016666668f;

		[Inject]
		public IConfigService configService;

		[Inject]
		public IGridMapService gridMapService;

		[Inject]
		public IContext context;

		[Inject]
		public IIsoItemFactory isoItemFactory;
		
		[Inject]
		public IIsoItemViewFactory isoItemViewFactory;
		
		[Inject]
		public IIsoLoaderService isoLoaderService;
		
		[Inject]
		public IPanelInfoBubbleService panelInfoBubbleService;
		
		[Inject]
		public IPanelInfoBubbleFactory panelInfoBubbleFactory;
		
		[Inject]
		public IPPTime ppTime;
		
		[Inject]
		public ISceneManager sceneManager;
		
		[Inject]
		public ISceneService sceneService;
		
		[Inject]
		public IIsoItemUpgradeTimerService upgradeTimerService;

		[Inject]
		public IRegionManager regionManager;

		[SerializeField]
		private IslandVehiclesController vehiclesController;
		
		/// <summary>
		/// Found in Awake among the parents; it carries the signal that delivers the game data.
		/// </summary>
		private IslandIsoRoot islandIsoRoot;

		private void Awake()
		{
			islandIsoRoot = GetComponentInParent<IslandIsoRoot>();
			// Fills the [Inject] fields; Awake runs before Start, so every service is set before
			// InitRoutine begins.
			Context.Inject(this);
		}

		private void Start()
		{
			StartCoroutine(InitRoutine());
		}

		/// <summary>
		/// Passes the last unlocked chapter number to the serialized vehicles controller, which
		/// chooses which vehicle objects are active.
		/// </summary>
		public void InitIslandVehicles()
		{
			vehiclesController.UpdateVehicles(sceneService.LastUnlockedChapterNumber);
		}

		private IEnumerator InitRoutine()
		{
			// Suspends until the root dispatches the game data; the value is taken from the signal
			// before it is reset.
			yield return islandIsoRoot.isoGameDataSignal.Await();
			var isoGameData = islandIsoRoot.isoGameDataSignal.Dispatched;
			islandIsoRoot.isoGameDataSignal.Reset();
			
			// Bundles are loaded and the UI root awaited before any item, view or tooltip is
			// created.
			yield return isoLoaderService.LoadBundlesForGameData(isoGameData);
			yield return sceneManager.Await<IslandIsoUIRoot>();

			InitGridMap(isoGameData);

			yield return SetupStatesAndContracts(isoGameData);

			yield return CreateIsoItemViews();

			yield return CreateInfoTooltipsForIsoItems();
			
			isoLoaderService.DispatchFinishedLoadingIso();

			context.Get<UpdateCloudsRenderTexture>().Execute();
		}

		/// <summary>
		/// The order matters: saved items go first so the monument ids they produce are known when
		/// GenerateLockedMonuments creates only the missing ones.
		/// </summary>
		private void InitGridMap(IsoGameData data)
		{
			var generatedMonumentIds = new List<string>();

			var config = configService.Get<IsoConfig>();
			GenerateItemsFromGameData(data, generatedMonumentIds);
			GenerateBlockersForTiles(config);
			GenerateBlockersForRegions(data);
			GenerateLockedMonuments(config, generatedMonumentIds);
		}

		private IEnumerator SetupStatesAndContracts(IsoGameData data)
		{
			// Time slicing: the first check compares against the start time, so a yield can come
			// right after the first item. After each resume the deadline becomes now plus about
			// 0.0167 s, and the loop yields again only once that deadline has passed.
			var time = ppTime.RealtimeSinceStartup;
			var map = gridMapService;
			var setupContract = context.Get<SetupContract>();
			foreach (var savedItem in data.iso_items)
			{
				var isoItem = map.GetItemAt(savedItem.x, savedItem.y);
				// No item sits at the saved cell, for example when GenerateItemsFromGameData
				// skipped it for an unknown type; that entry gets no state or contract.
				if (isoItem == null)
				{
					continue;
				}
				SetupState(isoItem, savedItem);
				setupContract.Execute(isoItem, savedItem);

				isoItem.IsFriendReward = savedItem.isFriendReward;
				if (ppTime.RealtimeSinceStartup > time)
				{
					yield return null;
					time = ppTime.RealtimeSinceStartup + COMPUTATION_TIME_PER_FRAME;
				}
			}
		}

		/// <summary>
		/// Derives the state from the item and its save data. For an item that is Upgrading or
		/// UnderConstruction, it registers a timer for the time left, e.g. finished_at 1000 and now
		/// 940 gives 60 s. When that timer completes, the timer-finished command runs for the item.
		/// </summary>
		private void SetupState(IsoItem isoItem, IsoItemSaveData savedItem)
		{
			isoItem.State = IsoItemManager.CalcStateForItem(isoItem, savedItem);
			if (isoItem.HasActiveUpgradeTimer)
			{
				var remainingTime = TimeSpan.FromSeconds(savedItem.finished_at - ppTime.UtcNowEpoch);
				upgradeTimerService.Register(isoItem, remainingTime, null,
					() => context.Get<IsoItemUpgradeTimerFinished>().Execute(isoItem));
			}
		}

		/// <summary>
		/// Creates a view and controller for every item in the grid map, including the blockers,
		/// clouds and locked monuments generated earlier.
		/// </summary>
		private IEnumerator CreateIsoItemViews()
		{
			var time = ppTime.RealtimeSinceStartup;
			var isoItems = gridMapService.GetAllItems();
			foreach(var isoItem in isoItems)
			{
				isoItemViewFactory.CreateViewAndController(isoItem);
				if (ppTime.RealtimeSinceStartup > time)
				{
					yield return null;
					time = ppTime.RealtimeSinceStartup + COMPUTATION_TIME_PER_FRAME;
				}
			}
		}

		private IEnumerator CreateInfoTooltipsForIsoItems()
		{
			var time = ppTime.RealtimeSinceStartup;
			var isoItems = gridMapService.GetAllItems();

			foreach (var isoItem in isoItems)
			{
				// Only items the factory accepts get a panel; each one is registered with the
				// service and shown at once.
				if (panelInfoBubbleFactory.CanCreate(isoItem))
				{
					var tooltipInfoPanel = panelInfoBubbleFactory.Create(isoItem);
					panelInfoBubbleService.AddPanel(isoItem, tooltipInfoPanel);
					panelInfoBubbleService.ShowPanel(isoItem);
				}

				if (ppTime.RealtimeSinceStartup > time)
				{
					yield return null;
					time = ppTime.RealtimeSinceStartup + COMPUTATION_TIME_PER_FRAME;
				}
			}
		}

		/// <summary>
		/// Generates IsoItems that are taken from the given data.
		/// </summary>
		private void GenerateItemsFromGameData(IsoGameData data, List<string> generatedMonumentIds)
		{
			foreach (var savedItem in data.iso_items)
			{
				// Saved items whose type has no loaded config are logged as a warning and skipped,
				// so they never enter the grid map.
				if (!isoLoaderService.HasItemConfig(savedItem.type_id.ToString()))
				{
					var errorValues = new Dictionary<string, object>()
					{
						{"ID", savedItem.type_id}
					};
					Alsanor.Services.ErrorAnalytics.Log.Warning("IsoItem not found!", "IsoItem not found!", errorValues);
					continue;
				}
				
				var createdIsoItem = isoItemFactory.CreateIsoItemFromSave(savedItem);

				// Monument config ids are collected so GenerateLockedMonuments can leave out
				// monuments the save already contains.
				if (createdIsoItem.IsMonument)
				{
					generatedMonumentIds.Add(createdIsoItem.Config.id);
				}
			}
		}

		private void GenerateLockedMonuments(IsoConfig config, List<string> alreadyGeneratedIds)
		{
			// Every config entry whose type_id was not generated from the save is created at
			// MONUMENT_LOCKED_LEVEL with state Default. The level is written onto the config entry
			// itself before it is converted to save data.
			foreach (var isoConfigItemData in config.iso_items)
			{
				if (!alreadyGeneratedIds.Contains(isoConfigItemData.type_id))
				{
					isoConfigItemData.level = IsoItem.MONUMENT_LOCKED_LEVEL;
					var monument = isoItemFactory.CreateIsoItemFromSave(isoConfigItemData.ToSaveData());
					monument.State = IsoItemState.Default;
				}
			}
		}

		private void GenerateBlockersForTiles(IsoConfig config)
		{
			var map = new AccessMap(config.access_map);
			// A fixed 40×40 tile area is scanned, x and y from 0 to 39; each tile the access map
			// reports as inaccessible gets a blocker item.
			var mapSize = 40;

			for (var x = 0; x < mapSize; x++)
			{
				for (var y = 0; y < mapSize; y++)
				{
					var gridPosition = new IntVector2(x, y);
					if (!map.IsTileAccessible(gridPosition))
					{
						isoItemFactory.CreateIsoItemBlocker(gridPosition);
					}
				}
			}
		}

		private void GenerateBlockersForRegions(IsoGameData data)
		{
			// regions is a jagged array indexed [regionX][regionY]. A value of 0 places a cloud at
			// the grid position that regionManager computes for that region; any other value
			// places nothing.
			for (var regionX = 0; regionX < data.regions.Length; regionX++)
			{
				var yLocks = data.regions[regionX];
				for (var regionY = 0; regionY < yLocks.Length; regionY++)
				{
					if (yLocks[regionY] == 0)
					{
						var regionPosition = new IntVector2(regionX, regionY);
						var worldGridPosition = regionManager.RegionToGridPosition(regionPosition);
						isoItemFactory.CreateIsoItemCloud(worldGridPosition);
					}
				}
			}
		}
	}
}
