using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.IO;
using System.Text.RegularExpressions;
using Alsanor.Downloads;
using PearlsPeril.Shared;
using System;
using Alsanor.Coroutines;
using Alsanor.UnityFramework;
using System.Runtime.CompilerServices;
using Alsanor.Lambda;
using Alsanor.Lambda.Control.Concurrent;
using PearlsPeril.GameState;
using PearlsPeril.Config;

namespace PearlsPeril.Island
{
    /// <summary>
    /// Handles loading iso assets from bundles
    /// especially for a given IsoGameData
    /// </summary>
    public class IsoLoader
    {
        #region internals
        /// This Regex is used to extract all info contained in the name of a sprite
        /// Different parts of the name are seperated by dots
        /// the general form should look like this
        /// 29_nat_gravel_10.0.4_.frame_1
        /// The first part is always a number and the identifier of the sprite
        /// The second part determines in which category the item belongs
        /// The rest if the name is optional (given here by =(...)?
        /// Some of the assets have additional data contained in their names
        /// for example the offset from the center for the isometric modules
        /// this additional data will be put in a match group named offsetX and offsetY. they are optional and will return empty if they are not contained in the name
        public static readonly Regex rexSpriteName = new Regex(@"(?<id>\d*)\.(?<category>\d)\.(?<name>.[^\.]*)(\.level(?<level>\d+))?(?<locked>\.locked)?(\.connectable(?<connectId>\d+))?(\.__(?<offsetX>[^,]*),(?<offsetY>.*)__)?(\.frame(_)?(?<frame>\d+))?");

        /// <summary>
        /// This string is used as a pattern to find sprite names with a certain level
        /// </summary>
        private const string patternSpriteName = "/{0}.{1}.";
        /// <summary>
        /// This callback is called when the iso was loaded
        /// </summary>
        private Action _finishedLoadingIso;
        /// <summary>
        /// The dict used to lookup all information that is configured in json
        /// </summary>
        private IsoItemConfigDict _configDict;
        /// <summary>
        /// A cache that holds all information to load sprites and sorts them by bundle
        /// this is the main object used by to look up names and resolve them with the currently loaded bundles
        /// 
        /// may be null if the bundles are currently not loaded!
        /// </summary>
        private IsoItemAssetNameCache assetCache;
        #endregion
        #region events
        /// <summary>
        /// When all items are added to the grid and everything is initialized,
        /// this event will be dispatched
        /// If the iso is loaded once,
        /// the event will no longer be dispatched and the function observing the event
        /// will be called immediately
        /// </summary>
        public event Action FinishedLoadingIso
        {
            // Late subscribers are called at once and never stored, so a handler added after
            // IsReady runs exactly once and removing it later does nothing.
            add
            {
                if (IsReady)
                {
                    value();
                }
                else
                {
                    _finishedLoadingIso += value;
                }
            }
            remove
            {
                _finishedLoadingIso -= value;
            }
        }

        /// <summary>
        /// The event which is dispatched if the progress of the downloads
        /// that occur when a user buys an item changes
        /// </summary>
        public event Action<LoadProgress> OnLoadProgressUpdated
        {
            // Both accessors lock on this instance, so adding and removing progress listeners from
            // different threads cannot lose a subscription.
            [MethodImpl(MethodImplOptions.Synchronized)]
            add
            {
                OnLoadProgressUpdatedInternal += value;
            }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove
            {
                OnLoadProgressUpdatedInternal -= value;
            }
        }

        private Action<LoadProgress> OnLoadProgressUpdatedInternal;
        #endregion
        #region properties
        /// <summary>
        /// Just returns the object defined in
        /// /game/Assets/scripts/Config/IsoItemConfigDict.cs
        /// This does not give the data independent dictionarys.
        /// For that use the <see cref="ConfigService.Get{T}"/>
        /// </summary>
        public IsoItemConfigDict ConfigDict
        {
            get
            {
                if (_configDict == null)
                {
                    _configDict = ServiceLocator.Get<ConfigService> ().Get<IsoItemConfigDict> ();
                }
                return _configDict;
            }
        }
        #endregion
        #region auto properties
        /// <summary>
        /// A flag that indicates if all Items were loaded and added to the grid correctly
        /// </summary>
        /// <value><c>true</c> if this instance is ready; otherwise, <c>false</c>.</value>
        public bool IsReady { get; private set; }
        #endregion

        #region public

        /// <summary>
        /// Loads all asset bundles which are needed to show every item of the iso
        /// with the configuration as described in the given data object
        /// </summary>
        /// <param name="data"></param>
        private Dictionary<Guid, Coroutine> coroutines = new Dictionary<Guid, Coroutine>();
        /// <summary>
        /// Each run is stored under a fresh Guid so Reset can stop every routine still in flight;
        /// the routine removes its own entry when it finishes.
        /// </summary>
        public Coroutine LoadBundlesForGameData(IsoGameData data)
        {
            Guid guid = Guid.NewGuid();
            var coroutine = WooroutineRunner.StartCoroutine(LoadBundlesForGameDataRoutine(data, guid));
            coroutines[guid] = coroutine;
            return coroutine;
        }

        /// <summary>
        /// Loads all asset bundles which are needed to show every item of the iso
        /// with the configuration as described in the given data object
        /// </summary>
        /// <param name="data">The IsoGameData object from a savegame file</param>
        /// <param name="guid">The key under which the running coroutine is stored</param>
        private IEnumerator LoadBundlesForGameDataRoutine(IsoGameData data, Guid guid)
        {
            //we need to wait, because the config may not have been loaded, yet
            yield return ServiceLocator.InjectServices(this);

            //gather a list of names with all bundles we need to load
            var bundlesToLoad = GetAllBundlesToLoad(data, ConfigDict);
            //only load bundles if they don't exist, yet
            bundlesToLoad = bundlesToLoad.Except(bundles.Keys).ToList();

            //start the load of those bundles
            var dls = ServiceLocator.Get<DownloadService>();
            // Bundles already in the dictionary were filtered out above, so only missing ones are
            // requested; an empty list still goes through the request and the await.
            var loadRequest = dls.LoadAssets(bundlesToLoad);
            // The request is kept so Reset can unload its bundles later; requests are never
            // removed from this list.
            loadRequests.Add(loadRequest);
            // The handler is subscribed only for the duration of the await and detached right
            // after, so old requests stop forwarding progress.
            loadRequest.LoadProgressUpdate += SendLoadProgressUpdate;
            yield return loadRequest.Await();
            loadRequest.LoadProgressUpdate -= SendLoadProgressUpdate;

            //check if any load failed, if yes: terminate the game and send log
            if (loadRequest.IsFailed)
            {
                //wait forever, since we dispatch an exception
                yield return loadRequest.Failures.First().wooroutine.DispatchExceptionAndYieldForever(
                    err => Async.DispatchException(err)
                );
            }

            //add all bundles to the cached bundle dictionary
            List<AssetBundle> bundlesToAdd = new List<AssetBundle>();
            // A failure while fetching one bundle is only logged, so bundles before it stay added
            // and the cache below is still built or extended.
            try
            {
                foreach (string bundleName in bundlesToLoad)
                {
                    var bundle = loadRequest.GetAssetBundle(bundleName);
                    bundlesToAdd.Add(bundle);
                    bundles[bundleName] = bundle;
                }
            }
            catch (Exception ex)
            {
                AlsanorDebug.LogError(ex);
            }

            // The first load builds the cache from all bundles; later loads only append the new
            // ones, because after Reset the cache is null and must be rebuilt.
            if (assetCache == null)
                assetCache = IsoItemAssetNameCache.CreateFromBundles(bundles);
            else
                assetCache.AddBundles(bundlesToAdd);

            // Reached only on a successful run; a failed load yields forever above and its entry
            // stays until Reset stops it.
            coroutines.Remove(guid);
        }

        private void SendLoadProgressUpdate(LoadProgress progress)
        {
            if (OnLoadProgressUpdatedInternal != null)
            {
                OnLoadProgressUpdatedInternal(progress);
            }
        }

        /// <summary>
        /// Gets a list of all bundle names, which have to be loaded
        /// in order to fully show all items that are described in the data object
        /// </summary>
        /// <returns>The all bundles to load.</returns>
        /// <param name="data">Data.</param>
        public static List<string> GetAllBundlesToLoad(IsoGameData data, IsoItemConfigDict configDict)
        {
            //sort the bundle name(s) into the different folders
            var bundleNames = new List<string>();

            //always load nature and gravel
            bundleNames.Add(GetBundleName("1"));
            // Category 1 and 2 bundles have no per-item split, so they are always needed whatever
            // the save contains.
            bundleNames.Add(GetBundleName("2"));

            // Every configured building gets its fundament bundle, level -2 mapping to level0,
            // even if the save has not placed it.
            var buildings = configDict.Values.Where(i => i.category == "buildings");
            foreach (var building in buildings)
            {
                //add the fundament bundle the premium bundle 
                bundleNames.Add(GetBundleNameForItem(building, -2));

                // Only the first saved item with this type id is considered; further copies of the
                // same building add nothing.
                var savedBuilding = data.iso_items.Find(i => i.type_id == building.IdAsInt);
                if (savedBuilding != null)
                {
                    //the building was already created in the save game:
                    //get the bundle for the current level of the building
                    if (savedBuilding.level > 0)
                        bundleNames.Add(GetBundleNameForItem(building, savedBuilding.level));
                    //also get the bundle for the next level, if the last is not reached yet
                    if (savedBuilding.level < building.level.Count - 1)
                        bundleNames.Add(GetBundleNameForItem(building, savedBuilding.level + 1));
                }
            }
            // Monuments use level -2 for the locked bundle and -1 for level0, so an unsaved
            // monument needs both.
            var monuments = configDict.Values.Where(i => i.category == "monuments");
            foreach (var monument in monuments)
            {
                // For a saved monument at level 2 with four configured levels, level2 and level3
                // bundles are added.
                var savedMonument = data.iso_items.Find(i => i.type_id == monument.IdAsInt);
                if (savedMonument != null)
                {
                    //the monument was already created in the save game:
                    //get the bundle for the current level of the monument
                    bundleNames.Add(GetBundleNameForItem(monument, savedMonument.level));
                    //also get the bundle for the next locked level
                    if (savedMonument.level < monument.level.Count - 1)
                        bundleNames.Add(GetBundleNameForItem(monument, savedMonument.level + 1));
                    
                }
                else
                {
                    //no monument is saved for that id
                    //get locked bundle plus the first bundle
                    bundleNames.Add(GetBundleNameForItem(monument, -2));
                    // -1 maps to level0 in GetBundleNamePrefix, the first unlocked level of the
                    // monument.
                    bundleNames.Add(GetBundleNameForItem(monument, -1));
                }
            }

            // The list may hold duplicates, for example level0 from both the fundament and a saved
            // level 0.
            return bundleNames;
        }

        /// <summary>
        /// Loads the sprite collection for an item from the bundle
        /// </summary>
        /// <returns>The shop sprite collection.</returns>
        /// <param name="itemId">Item identifier.</param>
        /// <param name="level">Level.</param>
        public static Wooroutine<ShopSpriteCollection> LoadShopSpriteCollection(string itemId, int level = 0)
        {
            //lookup the iso item
            var configDict = ServiceLocator.Get<ConfigService>().Get<IsoItemConfigDict>();
            //lookup the bundle name
            var category = IsoCategory.CategoryNameToInt(configDict[itemId].category);
            // Categories 1 and 2 share one bundle per category; 3 and 4 have one bundle per item
            // and level; anything else throws.
            string bundleName = null;
            if (category == 1 || category == 2)
                bundleName = GetBundleName(category.ToString());
            else if (category == 3 || category == 4)
                bundleName = GetBundleNameForItem(configDict[itemId], level);
            else
                throw new Exception("no bundle found for item " + itemId);

            //return the coroutine as wooroutine
            return WooroutineRunner.StartWooroutine<ShopSpriteCollection>(LoadSpriteFromBundle(bundleName, configDict[itemId], level));
        }

        /// <summary>
        /// This routine will always load the bundle first
        /// It does not reuse any of the cached bundles that already exist
        /// </summary>
        /// <returns>The sprite from bundle.</returns>
        /// <param name="bundleName">Bundle name.</param>
        /// <param name="isoItemConfig">Config.</param>
        /// <param name="level">Level.</param>
        private static IEnumerator LoadSpriteFromBundle(string bundleName, IsoItemConfig isoItemConfig, int level)
        {
            ShopSpriteCollection result = new ShopSpriteCollection();

            //load the bundle
            var dls = ServiceLocator.Get<DownloadService>();
            // The bundle is always requested anew here, independent of the bundles already held by
            // an IsoLoader instance.
            var loadRequest = dls.LoadAssets(bundleName.Yield());
            yield return loadRequest.Await();
            var bundle = loadRequest.GetAssetBundle(bundleName);

            //loop through assets and search for ones which fit to the category and id
            var assetNames = bundle
                .GetAllAssetNames().Select(a => Path.GetFileName(a))
                .Where(a => a.StartsWith(isoItemConfig.id + "."));
            
            // Only assets whose file name starts with the item id followed by a dot are checked.
            foreach (string name in assetNames)
            {
                // int.Parse on the level group throws if a matching name carries no level part.
                var nameParams = rexSpriteName.Match(name);
                //only proceed if this is the right level
                if (int.Parse(nameParams.Groups["level"].Value) == level)
                {
                    //check if it is an animated item
                    if(!nameParams.Groups["frame"].Value.IsNullOrEmpty())
                    {
                        //check if it is the first or the last frame of the animation
                        //for the shop we only need the first
                        //the last frame is different from the art and is only used in-game
                        if (int.Parse(nameParams.Groups["frame"].Value) == 1)
                        {
                            // Only frame 1 is loaded for the shop; other frames are skipped.
                            var spriteLoader = bundle.LoadAssetAsync<Sprite>(name);
                            yield return spriteLoader;
                            
                            result.firstFrame = spriteLoader.asset as Sprite;
                        }
                    }
                    else
                    {
                        //load the main sprite of the item
                        var spriteLoader = bundle.LoadAssetAsync<Sprite>(name);
                        yield return spriteLoader;

                        result.shopSprite = spriteLoader.asset as Sprite;
                    }
                }
            }

            // The last yielded value becomes the Wooroutine result; fields stay null if no asset
            // matched.
            yield return result;
        }

        /// <summary>
        /// Gets the name of the bundle from the array part of the name
        /// </summary>
        /// <returns>The bundle name.</returns>
        /// <param name="namePart">Name part.</param>
        public static string GetBundleName(string namePart)
        {
            // Example: namePart "3_12_level1" gives "iso_items/iso_3_12_level1." followed by the
            // device resolution.
            var bundleName = string.Format("iso_items/iso_{0}.{1}", namePart, DeviceUtil.Resolution);
            return bundleName;
        }

        /// <summary>
        /// Gets the name of the bundle of a specific iso item
        /// and all its information (id, category, name, level, locked/reachable)
        /// 
        /// If you are loading a building you obviously need to pass the building's level to make sure
        /// you get the correct bundle name
        /// </summary>
        /// <returns>The bundle name for item.</returns>
        /// <param name="config">Item config.</param>
        public static string GetBundleNameForItem(IsoItemConfig config, int level = -2)
        {
            var namePart = GetBundleNamePrefix(config, level);
            return GetBundleName(namePart);
        }

        /// <summary>
        /// Gets the bundle name prefix for item.
        /// This function constructs the name of the bundle part
        /// of the bundle file which should be loaded in order to load
        /// the correct item
        /// </summary>
        /// <returns>The bundle name prefix for item.</returns>
        /// <param name="config">Config.</param>
        /// <param name="level">Level.</param>
        private static string GetBundleNamePrefix(IsoItemConfig config, int level)
        {
            var category = IsoCategory.CategoryNameToInt(config.category);

            // Buildings clamp negative levels to 0, so -2 and -1 both give level0.
            if (category == 3)
            {
                //building
                return string.Format("{0}_{1}_level{2}", category, config.id, level < 0 ? 0 : level);
            }
            else if (category == 4)
            {
                //monument
                string levelPart;
                // Monuments: -1 and 0 give level0, higher levels their own number, anything below
                // -1 the locked bundle.
                if (level >= -1)
                    levelPart = "level" + Math.Max(0, level);
                else
                    levelPart = "locked";
                // Example: category 4, id "7", level -2 gives "4_7_locked".
                return string.Format("{0}_{1}_{2}", category, config.id, levelPart);
            }
            else
            {
                //anything else is just in category <n>.bundle
                return category.ToString();
            }
        }
        #endregion

        /// <summary>
        /// assetCache is null before the first load finishes and after Reset, so this and the other
        /// cache lookups need bundles to be loaded.
        /// </summary>
        public Sprite GetSprite(IsoItem item)
        {
            return assetCache.GetSprite(item.Config, item.Level);
        }

        /// <summary>
        /// Gets the connectable sprite according to the unique item and a connection value.
        /// Make sure to check IsItemConnectable first
        /// </summary>
        /// <returns>The connectable sprite.</returns>
        /// <param name="itemConfig">The connectable iso item's config.</param>
        /// <param name="connectionValue">Connection value.
        /// This is the number which is produced by the GridMap
        /// to signify which neighbours the item has</param>
        public Sprite GetSpriteForConnectable(IsoItemConfig itemConfig, int connectionValue)
        {
            return assetCache.GetConnectableSprite(itemConfig, connectionValue);
        }

        public bool IsItemConnectable(IsoItemConfig itemConfig)
        {
            // Only items in the plants category can be connectable; the cache is not asked for
            // others.
            if (itemConfig.category != "plants") return false;
            return assetCache.IsConnectable(itemConfig);
        }
        
        /// <summary>
        /// Get the certain shop sprites from bundle
        /// </summary>
        /// <returns>The shop sprites from sprite sheet.</returns>
        /// <param name="itemConfig">Item config.</param>
        public ShopSpriteCollection GetShopSprites(IsoItemConfig itemConfig)
        {
            ShopSpriteCollection result = new ShopSpriteCollection();

            result.shopSprite = assetCache.GetSprite(itemConfig, 0);
            
            if (assetCache.HasAnimation(itemConfig, 0))
            {
                // Only the first frame is shown in the shop, so only index 0 is read.
                result.firstFrame = assetCache.GetFrames(itemConfig, 0)[0];
            }

            return result;
        }

        /// <summary>
        /// Gets the preview sprite of a config with a certain level from the currently loaded bundles.
        /// If the bundle is not yet loaded the coroutine will not terminate until it is loaded
        /// </summary>
        /// <returns>The preview sprite.</returns>
        /// <param name="config">Config.</param>
        /// <param name="level">Level.</param>
        public Wooroutine<Sprite> GetPreviewSprite(IsoItemConfig config, int level)
        {
            return WooroutineRunner.StartWooroutine<Sprite>(GetPreviewSpriteRoutine(config, level));
        }

        /// <summary>
        /// Gets the preview sprite of a config with a certain level from the currently loaded bundles.
        /// If the bundle is not yet loaded the coroutine will not terminate until it is loaded
        /// </summary>
        /// <returns>The preview sprite.</returns>
        /// <param name="config">Config.</param>
        /// <param name="level">Level.</param>
        private IEnumerator GetPreviewSpriteRoutine(IsoItemConfig config, int level)
        {
            //wait until the bundle is loaded
            while (assetCache == null || !assetCache.HasBundleAndSprite(config, level))
            {
                // Polls once per frame with no timeout; if the bundle never arrives the routine
                // never ends.
                yield return null;
            }
            yield return assetCache.GetSprite(config, level);
        }

        public Sprite[] GetFrames(IsoItem item)
        {
            return assetCache.GetFrames(item.Config, item.Level);
        }

        /// <summary>
        /// Gets the sprite offset given in the name of the sprite
        /// z is always assumed to be 0, since it is only to relocate the y position in height
        /// </summary>
        /// <returns>The sprite offset.</returns>
        /// <param name="spriteName">Sprite name.</param>
        public Vector3 GetSpriteOffset(string spriteName)
        {
            // Names without an offset part give a zero vector; example ".__1.5,-2__" gives (1.5,
            // -2, 0), parsed with invariant culture so the dot is always the decimal separator.
            var nameParams = rexSpriteName.Match(spriteName);
            Vector3 result = new Vector3();
            if (!nameParams.Groups["offsetX"].Value.IsNullOrEmpty())
            {
                result.x = float.Parse(nameParams.Groups["offsetX"].Value, CultureInfo.InvariantCulture);
                result.y = float.Parse(nameParams.Groups["offsetY"].Value, CultureInfo.InvariantCulture);
            }
            return result;
        }

        /// <summary>
        /// Resets this instance
        /// </summary>
        public void Reset()
        {
            // Stops running loads first so none of them can add bundles after the dictionary is
            // cleared.
            foreach (var coroutine in coroutines.Values)
            {
                WooroutineRunner.StopCoroutine(coroutine);
            }
            foreach(LoadRequest req in loadRequests) {
                // Unloading with true also unloads objects loaded from the bundles, so sprites
                // handed out earlier become invalid.
                req.Unload(true);
            }


            // IsReady is not reset here, so FinishedLoadingIso subscribers are still called
            // immediately after a reset.
            bundles.Clear();

            assetCache = null;
        }

        /// <summary>
        /// Dispatches the finished loading iso event
        /// </summary>
        public void DispatchFinishedLoadingIso()
        {
            // Set before invoking handlers so a handler that subscribes again is called at once
            // instead of being dropped by the clear below.
            IsReady = true;
            if (_finishedLoadingIso != null)
            {
                _finishedLoadingIso();
                _finishedLoadingIso = null;
            }
        }

        /// <summary>
        /// Handles an iso item upgraded in level.
        /// </summary>
        /// <param name="item">Item.</param>
        public void HandleIsoItemUpgraded(IsoItem item)
        {
            // Reloads for the whole save; already loaded bundles are skipped, so this in practice
            // fetches the next-level bundle.
            LoadBundlesForGameData(ServiceLocator.Get<AuthenticationService> ().GameData);
        }
        #region internal
        /// <summary>
        /// The dictionary relating bundle names to loaded bundles
        /// </summary>
        private Dictionary<string, AssetBundle> bundles = new Dictionary<string, AssetBundle>();

        private List<LoadRequest> loadRequests = new List<LoadRequest> ();
        #endregion
    }
}
