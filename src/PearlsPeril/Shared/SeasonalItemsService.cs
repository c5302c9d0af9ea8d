/*
 * Decides which seasonal item set is active from the configured time windows, and exposes that
 * set's items, localized texts and bundle sprites. Init reads both configs and starts loading the
 * active set's asset bundle. Once loaded, the bundle replaces any earlier one and supplies the
 * icon and teaser sprites. ActiveSet and the properties built on it read configs assigned only in
 * Init, so Init must run first.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Config;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using PearlsPeril.Logging;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.Downloads;
using Alsanor.MinMVC;
using IContext = Alsanor.MinMVC.IContext;

namespace PearlsPeril.Shared
{
    public class SeasonalItemsService
    {
        [Inject]
        public IPPTime ppTime;
        
        [Inject]
        public IWooroutineRunner wooroutineRunner;
        
        [Inject]
        public ILog log;
        
        [Inject]
        public PPDownloadService ppDownloadService;

        [Inject]
        public IContext context;
        
        [Inject]
        public ILocalizationService localizationService;
        
        [Inject]
        public IConfigService configService;

        private SeasonalIsoSetsConfig seasonalIsoSetsConfig;
        private SeasonalIsoSetBundle seasonalIsoSetBundle;
        private IsoItemConfigDict isoItemConfig;

        /// <summary>
        /// True only when a set is active and at least one configured item's id appears in its
        /// featured list.
        /// </summary>
        public bool HasActiveSet
        {
            get
            {
                var activeSet = ActiveSet;
                return activeSet != null && isoItemConfig.Any(c => activeSet.featured.Contains(c.Value.id));
            }
        }

        public SeasonalIsoSet ActiveSet
        {
            get
            {
                // Both bounds are exclusive, and the first matching set in list order wins. For
                // example, a set starting at midnight is not yet active at exactly midnight.
                var now = ppTime.UtcNow;
                foreach (var s in seasonalIsoSetsConfig.sets)
                {
                    if (now > s.start && now < s.end)
                    {
                        return s;
                    }
                }

                return null;
            }
        }

        public List<IsoItemConfig> ActiveSetItems
        {
            get
            {
                var activeSet = ActiveSet;
                // Matches featured entries against the item dictionary keys, and returns an empty
                // list when no set is active.
                return activeSet != null
                    ? isoItemConfig.Where(kvp => activeSet.featured.Contains(kvp.Key)).Select(kvp => kvp.Value).ToList()
                    : new List<IsoItemConfig>();
            }
        }

        public Sprite ActiveShopIconSprite => GetSprite("shop-seasonal-icon.png");

        public Sprite ActiveTeaserSprite => GetSprite("shop-seasonal-teaser.png");

        public string ActiveSetLocalisedName => HasActiveSet ? localizationService.GetText("seasonal_iso_set." + ActiveSet.theme + ".name") : string.Empty;

        public string ActiveSetLocalisedSubHeader
        {
            get
            {
                if (HasActiveSet)
                {
                    string text = "popup.iso.season.limited_offer";
                    // Adding one and truncating counts a partial day as a full one. For example,
                    // 0.5 days left gives 1, 2.3 gives 3, and 5 gives 6.
                    int daysUntilEnd = (int) ((ActiveSet.end - ppTime.UtcNow).TotalDays + 1d);
                    // A count of 1 uses the singular text, 2 or 3 use the plural countdown, and
                    // anything larger uses the limited-offer text. Each text receives the count as
                    // its days parameter.
                    if (daysUntilEnd == 1)
                    {
                        text = "popup.iso.season.daysleft_singular";
                    }
                    else if (daysUntilEnd <= 3)
                    {
                        text = "popup.iso.season.daysleft";
                    }
                    return localizationService.GetText(text, new LocaParam("days", daysUntilEnd));
                }

                return string.Empty;
            }
        }

        public void Init()
        {
            seasonalIsoSetsConfig = configService.Get<SeasonalIsoSetsConfig>();
            isoItemConfig = configService.Get<IsoItemConfigDict>();
            // Loading runs as a coroutine, so the sprite properties return null until the bundle
            // arrives.
            wooroutineRunner.StartCoroutine(LoadAssets());
        }

        public IEnumerator LoadAssets()
        {
            // Nothing is loaded when no set is active, or when the active set features no
            // configured item.
            if (HasActiveSet)
            {
                yield return LoadAssetBundle(ActiveSet.theme);
            }
        }

        private IEnumerator LoadAssetBundle(string assetBundleId)
        {
            if(String.IsNullOrEmpty(assetBundleId))
            {
                // the loading request does not fail on null or empty urls
                log.Warn("Empty seasonal iso set asset bundle id provided");
                yield break;
            }

            // The URL combines the theme with the device resolution, the same resolution the
            // bundle uses for its lookup prefix.
            string url = $"seasonal_iso_sets/{assetBundleId}.{PPAdapters.Device.Resolution}";
            LoadRequest request = ppDownloadService.LoadAssets(new[] { url }, true, false, AssetVersionMode.UseServerVersionPrimarily);
            yield return request;

            AssetBundle retrievedAssetBundle = request.GetAssetBundle(url);

            // inject does not work here because this method is called before fragment initialisation
            SeasonalIsoSetBundle setBundle = context.Create<SeasonalIsoSetBundle>();

            // The new bundle is fully initialised before the previous one is disposed, so
            // seasonalIsoSetBundle never points at a disposed bundle.
            setBundle.Init(assetBundleId, retrievedAssetBundle);
            
            if (seasonalIsoSetBundle != null)
            {
                UnloadAssetBundle(seasonalIsoSetBundle);
                seasonalIsoSetBundle = null;
            }
            seasonalIsoSetBundle = setBundle;
        }

        private static void UnloadAssetBundle(SeasonalIsoSetBundle bundle)
        {
            if (bundle != null)
            {
                bundle.Dispose();
            }
        }

        private Sprite GetSprite(string name)
        {
            // Returns null until a bundle has loaded. The name is lower-cased here and again
            // inside the bundle lookup.
            if (seasonalIsoSetBundle == null)
            {
                return null;
            }

            return seasonalIsoSetBundle.GetSprite(name.ToLowerInvariant());
        }
    }
}
