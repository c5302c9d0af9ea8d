/*
 * Loads isometric item asset bundles and serves sprites from them. LoadBundlesForGameData works
 * out which bundles a save needs and downloads the ones not yet held. It stores them by path and
 * builds or extends a name cache, which the sprite getters read. LoadSpritePair loads one bundle
 * on its own. Reset stops running loads, unloads them and drops the cache.
 * DispatchFinishedLoadingIso marks the service ready and fires its signal once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using Alsanor.Coroutines;
using Alsanor.Downloads;
using Alsanor.MinMVC;
using Alsanor.Signals;
using UnityEngine;
using Alsanor.Lambda.Control.Concurrent;
using Alsanor.Services.ErrorAnalytics;

namespace PearlsPeril.Island
{
	public class IsoLoaderService : IIsoLoaderService
	{
		/// <summary>
		/// Keyed by bundle path; the keys filter already held bundles out of later loads.
		/// </summary>
		readonly Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();
		/// <summary>
		/// Parses asset file names. For example, "25.1.hut.level2.frame_1" gives id 25, category 1,
		/// name hut, level 2 and frame 1; the level, locked, connectable, offset and frame parts
		/// are optional.
		/// </summary>
		public static readonly System.Text.RegularExpressions.Regex rexSpriteName = new System.Text.RegularExpressions.Regex(@"(?<id>\d*)\.(?<category>\d)\.(?<name>.[^\.]*)(\.level(?<level>\d+))?(?<locked>\.locked)?(\.connectable(?<connectId>\d+))?(\.__(?<offsetX>[^,]*),(?<offsetY>.*)__)?(\.frame(_)?(?<frame>\d+))?");

		/// <summary>
		/// Loads are kept by Guid so Reset can stop any that are still running; a load that
		/// finishes removes its own entry.
		/// </summary>
		readonly Dictionary<Guid, Coroutine> coroutines = new Dictionary<Guid, Coroutine>();
		/// <summary>
		/// Reset unloads every request kept here.
		/// </summary>
		readonly List<LoadRequest> loadRequests = new List<LoadRequest>();

		[Inject]
		public IConfigService configService;

		[Inject]
		public IGameStateService gameState;

		[Inject]
		public PPDownloadService ppDownloadService;

		[Inject]
		public IWooroutineRunner wooroutineRunner;

		[Inject]
		public ILog log;

		[Inject]
		public IPPTime ppTime;

		[Inject]
		public GameState.IIsoItemManager isoItemManager;

		IsoItemConfigDict _configDict;
		IsoItemAssetNameCache assetCache;

		public IsoLoaderService()
		{
			this.FinishedLoadingIso = new PPSignal();
			this.OnLoadProgressUpdated = new PPSignal<LoadProgress>();
		}

		public PPSignal FinishedLoadingIso { get; private set; }
		public PPSignal<LoadProgress> OnLoadProgressUpdated { get; private set; }

		private IsoItemConfigDict ConfigDict {
			get {
				// The config dictionary is fetched on first use and cached after that.
				if (this._configDict == null) {
					this._configDict = this.configService.Get<IsoItemConfigDict>();
				}
				return this._configDict;
			}
		}

		public bool IsReady { get; private set; }

		public bool HasItemConfig(string isoItemId)
		{
			return this.ConfigDict.ContainsKey(isoItemId);
		}

		public Coroutine LoadBundlesForGameData(IsoGameData data)
		{
			var guid = Guid.NewGuid();
			var coroutine = this.wooroutineRunner.StartCoroutine(
				this.LoadBundlesForGameDataRoutine(data, guid)
			);
			this.coroutines[guid] = coroutine;
			return coroutine;
		}

		IEnumerator LoadBundlesForGameDataRoutine(IsoGameData data, Guid guid)
		{
			// The exact type is compared, so only a plain GameStateData supplies a building
			// inventory.
			var buildingInventory = data.GetType() != typeof(GameStateData)
										? null
										: ((GameStateData)data).building_inventory;
			// The player is in the funnel while no item with id 25 exists, the same id
			// GetAllBundlesToLoad uses for the funnel headquarters.
			bool isInFunnel = !this.isoItemManager.HasItem(25);
			var bundlesToLoad = GetAllBundlesToLoad(data, this.ConfigDict, buildingInventory, isInFunnel);
			// Except removes paths already held and also drops duplicates that GetAllBundlesToLoad
			// can produce.
			bundlesToLoad = bundlesToLoad.Except(this.bundles.Keys).ToList();
			var loadRequest = this.ppDownloadService.LoadAssets(bundlesToLoad, true, false, AssetVersionMode.UseServerVersionPrimarily);
			this.loadRequests.Add(loadRequest);
			// Progress is forwarded only while this load is awaited.
			loadRequest.LoadProgressUpdate += SendLoadProgressUpdate;
			yield return loadRequest;
			loadRequest.LoadProgressUpdate -= SendLoadProgressUpdate;

			if (loadRequest.IsFailed)
			{
				// The first failure's exception is passed to Async.DispatchException.
				yield return loadRequest
					.Failures
					.First()
					.wooroutine
					.DispatchExceptionAndYieldForever(ex => {
						Async.DispatchException(ex);
						return;
					});
			}

			List<AssetBundle> bundlesToAdd = new List<AssetBundle>();
			// A throw stops the loop: bundles added before it stay registered, the error is logged
			// and the cache is still updated with them.
			try {
				foreach (var bundlePath in bundlesToLoad) {
					var bundle = loadRequest.GetAssetBundle(bundlePath);
					bundlesToAdd.Add(bundle);
					this.bundles[bundlePath] = bundle;
				}
			}
			catch(Exception e) {
				this.log.Error("could not load asset bundle", e);
			}
			// The first load builds the cache from every held bundle; later loads add only their
			// new ones.
			if (this.assetCache == null) {
				this.assetCache = IsoItemAssetNameCache.CreateFromBundles(this.bundles);
			}
			else {
				this.assetCache.AddBundles(bundlesToAdd);
			}

			this.coroutines.Remove(guid);
			yield break;
		}

		void SendLoadProgressUpdate(LoadProgress progress)
		{
			this.OnLoadProgressUpdated.Dispatch(progress);
		}

		/// <summary>
		/// The list may contain duplicates. The funnel uses funnel variants of parts 1 and 2 plus
		/// headquarters level 1. For example, a building with four levels saved at level 2 adds
		/// level0, level2 and level3, plus its max level if it is in the inventory.
		/// </summary>
		public static List<string> GetAllBundlesToLoad(IsoGameData data, IsoItemConfigDict configDict, IsoItemInventory buildingInventory = null, bool isFunnel = false)
		{
			var bundlesToLoad = new List<string>();
			if (isFunnel) {
				bundlesToLoad.Add(GetBundleName("1_funnel"));
				bundlesToLoad.Add(GetBundleName("2_funnel"));
				var hq = configDict.Values.FirstOrDefault(i => i.IsBuilding && i.id == "25");
				if (hq != null) {
					bundlesToLoad.Add(GetBundleNameForItem(hq, 1));
				}
			} else {
				bundlesToLoad.Add(GetBundleName("1"));
				bundlesToLoad.Add(GetBundleName("2"));
			}

			var configs = configDict.Values.Where(i => i.IsBuilding);
			foreach (var building in configs) {
				bundlesToLoad.Add(GetBundleNameForItem(building));
				var buildingSaveData = data.iso_items.Find(i => i.type_id == building.IdAsInt);
				if (buildingSaveData != null) {
					if (buildingSaveData.level > 0) {
						bundlesToLoad.Add(GetBundleNameForItem(building, buildingSaveData.level));
					}
					if (buildingSaveData.level < building.level.Count - 1) {
						bundlesToLoad.Add(GetBundleNameForItem(building, buildingSaveData.level + 1));
					}
				}
				if (buildingInventory != null && buildingInventory.items.Find(i => i.type_id == building.IdAsInt) != null) {
					bundlesToLoad.Add(GetBundleNameForItem(building, building.GetMaxLevel()));
				}
			}
			// A placed monument needs its current and next level. An unplaced one needs its locked
			// bundle (default level -2) and level0 (-1 is clamped to 0).
			var monuments = configDict.Values.Where(i => i.IsMonument);
			foreach (var monument in monuments) {
				var monumentSaveData = data.iso_items.Find(i => i.type_id == monument.IdAsInt);
				if (monumentSaveData != null) {
					bundlesToLoad.Add(GetBundleNameForItem(monument, monumentSaveData.level));
					if (monumentSaveData.level < monument.level.Count - 1) {
						bundlesToLoad.Add(GetBundleNameForItem(monument, monumentSaveData.level + 1));
					}
				}
				else {
					bundlesToLoad.Add(GetBundleNameForItem(monument));
					bundlesToLoad.Add(GetBundleNameForItem(monument, -1));
				}
			}


			return bundlesToLoad;
		}
		public Wooroutine<SpritePair> LoadSpritePair(string spriteName, int level = 0)
		{
			const string BUILDINGS = "buildings";
			const string MONUMENTS = "monuments";
			const string PLANTS = "plants";
			const string DECO = "decorations";
			const string REWARDABLES = "rewardables";

			var config = this.ConfigDict[spriteName];
			string bundleName;
			// Plants, decorations and rewardables share one bundle per category, while buildings
			// and monuments use a bundle per level; any other category throws.
			switch (config.category) {
			case PLANTS:
			case DECO:
			case REWARDABLES:
				bundleName = GetBundleName(config.CategoryAsInt.ToString());
				break;
			case BUILDINGS:
			case MONUMENTS:
				bundleName = GetBundleNameForItem(config, level);
				break;
			default:
				throw new Exception($"no bundle found for item with id {config.id}");
			}

			return this.wooroutineRunner.StartWooroutine<SpritePair>(this.LoadSpriteFromBundle(bundleName, config, level));
		}
		IEnumerator LoadSpriteFromBundle(string bundleName, IsoItemConfig isoItemConfig, int level)
		{
			SpritePair result = new SpritePair();
			var loadRequest = this.ppDownloadService.LoadAssets(bundleName.YieldOnItem(), true, false, AssetVersionMode.UseServerVersionPrimarily);
			yield return loadRequest;
			var bundle = loadRequest.GetAssetBundle(bundleName);
			var assetNames = bundle
				.GetAllAssetNames()
				.Select(Path.GetFileName)
				.Where(a => a.StartsWith(isoItemConfig.id + "."));
			foreach (var assetName in assetNames) {
				var spriteMatch = rexSpriteName.Match(assetName);
				// A name without a level is a level 0 sprite, as the asset cache reads it.
				var spriteLevel = spriteMatch.Groups["level"].Value.IsNullOrEmpty() ? 0 : int.Parse(spriteMatch.Groups["level"].Value);
				if (spriteLevel != level)
					continue;
				// Frame 1 becomes the second sprite and an unframed asset the first; other frames
				// are skipped.
				if (!spriteMatch.Groups["frame"].Value.IsNullOrEmpty()) {
					if (int.Parse(spriteMatch.Groups["frame"].Value) == 1) {
						var spriteLoader = bundle.LoadAssetAsync<Sprite>(assetName);
						yield return spriteLoader;
						result.secondSprite = (Sprite)spriteLoader.asset;
					}
				} else {
					var spriteLoader = bundle.LoadAssetAsync<Sprite>(assetName);
					yield return spriteLoader;
					result.firstSprite = (Sprite)spriteLoader.asset;
				}
			}
			yield return result;
		}
		public static string GetBundleName(string namePart)
		{
			// For example, "1_funnel" becomes "iso_items/iso_1_funnel." followed by the device
			// resolution.
			return string.Format("iso_items/iso_{0}.{1}", namePart, PPAdapters.Device.Resolution);
		}
		public static string GetBundleNameForItem(IsoItemConfig config, int level = -2)
		{
			var prefix = GetBundleNamePrefix(config, level);
			return GetBundleName(prefix);
		}
		static string GetBundleNamePrefix(IsoItemConfig config, int level)
		{
			var category = config.CategoryAsInt;
			if (config.IsBuilding) {
				// For a building, any negative level maps to level0, so id 25 in category 1 at the
				// default -2 gives "1_25_level0".
				return $"{category}_{config.id}_level{(level < 0 ? 0 : level)}";
			}
			if (config.IsMonument) {
				// For a monument, -1 and above give levelN clamped at 0, while the default -2
				// gives "locked".
				var lvl = level >= -1 ? $"level{Math.Max(0, level)}" : "locked";
				return $"{category}_{config.id}_{lvl}";
			}
			return category.ToString();
		}

		public void Reset()
		{
			foreach (var value in this.coroutines.Values) {
				this.wooroutineRunner.StopCoroutine(value);
			}
			foreach (var loadRequest in this.loadRequests) {
				loadRequest.Unload(true);
			}
			// Clearing the bundles and cache makes the next load fetch and cache everything
			// afresh.
			this.bundles.Clear();
			assetCache = null;
			IsReady = false;
		}

		public void DispatchFinishedLoadingIso()
		{
			this.IsReady = true;
			// The breadcrumb records whether a cache existed when loading was reported finished.
			AddBreadcrumb(!ReferenceEquals(assetCache, null));
			this.FinishedLoadingIso.Dispatch();
			// Listeners are removed after dispatch, so each one is called once.
			this.FinishedLoadingIso.RemoveAllListeners();
		}

		void AddBreadcrumb(bool value)
		{
			var breadcrumb = $"[IsoLoader] is ready {value} at {ppTime.RealtimeSinceStartup}";
			ErrorAnalytics.AddBreadcrumb(breadcrumb);
		}

		public void LoadBundles()
		{
			LoadBundlesForGameData(this.gameState.GameData);
		}

		public Sprite GetSprite(string id, int level)
		{
			// These getters read the cache, which exists only after a bundle load has completed;
			// before that assetCache is null.
			return this.assetCache.GetSprite(id, level);
		}

		public Sprite GetSpriteForConnectable(string id, int connectionValue)
		{
			return this.assetCache.GetConnectableSprite(id, connectionValue);
		}

		public bool IsItemConnectable(IsoItemConfig itemConfig)
		{
			// Only plants can be connectable.
			return itemConfig.IsPlant && this.assetCache.IsConnectable(itemConfig.id);
		}

		public SpritePair GetSpritePair(string id, int level = 0)
		{
			return new SpritePair {
				firstSprite = this.assetCache.GetSprite(id, level),
				secondSprite = this.assetCache.GetFrame(id, level, 0)
			};
		}

		public Wooroutine<SpritePair> GetPreviewSprites(IsoItemConfig config, int level)
		{
			// This only waits for the cache; it starts no download.
			return this.wooroutineRunner.StartWooroutine<SpritePair>(this.GetPreviewSpriteRoutine(config.id, level));
		}

		IEnumerator GetPreviewSpriteRoutine(string id, int level)
		{
			// Polls once per frame until a load has built the cache and it holds the bundle and
			// sprite; it never returns if they never arrive.
			while (this.assetCache == null || !this.assetCache.HasBundleAndSprite(id, level))
			{
				yield return null;
			}

			yield return this.GetSpritePair(id, level);
		}

		public Sprite[] GetAnimationFrames(string id, int level)
		{
			return this.assetCache.GetFrames(id, level);
		}

		public bool TryGetConfigById(string isoItemId, out IsoItemConfig isoItemConfig)
		{
			isoItemConfig = null;
			if (this.ConfigDict.ContainsKey(isoItemId)) {
				isoItemConfig = this.ConfigDict[isoItemId];
				return true;
			}
			return false;
		}
		public Vector3 GetSpriteOffset(string spriteName)
		{
			var match = rexSpriteName.Match(spriteName);
			Vector3 result = new Vector3();
			string offsetX = match.Groups["offsetX"].Value;
			string offsetY = match.Groups["offsetY"].Value;
			if (!offsetX.IsNullOrEmpty()) {
				// Invariant culture makes "1.5" parse the same in every locale.
				// "12.4.rock.__1.5,-2__" gives (1.5, -2, 0), and a name without an offset gives
				// the zero vector.
				result.x = float.Parse(offsetX, System.Globalization.CultureInfo.InvariantCulture);
				result.y = float.Parse(offsetY, System.Globalization.CultureInfo.InvariantCulture);
			}
			return result;
		}
	}

	/// <summary>
	/// The monument view controller casts its view to this type.
	/// </summary>
	public class IsoItemMonumentView : IsoItems.IsoItemView
	{
	}
}
