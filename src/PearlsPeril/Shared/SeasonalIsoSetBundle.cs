/*
 * Holds the assets of one seasonal asset bundle in memory and serves sprites from it by name. Init
 * records the theme and bundle name, builds a lookup prefix from a base path and the device
 * resolution, and loads every asset into a dictionary keyed by lower-cased asset name. Get looks
 * names up under that prefix. Dispose drops the dictionary, so later lookups log an error and
 * return null.
 */
using System;
using System.Collections.Generic;
using PearlsPeril.Logging;
using UnityEngine;
using Alsanor.Downloads;
using Alsanor.MinMVC;

namespace PearlsPeril.Shared
{
    public class SeasonalIsoSetBundle : IDisposable
    {
        [Inject]
        public ILog log;

        public string BundleTheme { get; private set; }

        private const string BUNDLE_BASE_PATH = "assets/content/seasonal_iso_sets/";
        private string bundleName;
        private string bundlePath;
        private Dictionary<string, object> cachedAssetBundle = new Dictionary<string, object>();
        
        public void Dispose()
        {
            cachedAssetBundle = null;
        }
        
        public void Init(string configId, AssetBundle assetBundle)
        {
            BundleTheme = configId;
            bundleName = assetBundle.name;
            bundlePath = BUNDLE_BASE_PATH + PPAdapters.Device.Resolution;

            CacheAssetBundleContent(assetBundle);
        }
        
        private void CacheAssetBundleContent(AssetBundle assetBundle)
        {
            string[] assetNames = assetBundle.GetAllAssetNames();
            
            // Recreated here because Dispose sets the dictionary to null, which lets Init work
            // after Dispose.
            if (cachedAssetBundle == null)
            {
                cachedAssetBundle = new Dictionary<string, object>();
            }

            foreach (string assetName in assetNames)
            {
                UnityEngine.Object asset = assetBundle.LoadAsset(assetName);
                // Image assets are cached as their sprite sub-asset when one exists.
                cachedAssetBundle[assetName.ToLower()] = asset is Texture2D ? assetBundle.LoadAsset<Sprite>(assetName) ?? asset : asset;
            }
        }

        public Sprite GetSprite(string name)
        {
            return Get<Sprite>(name);
        }

        private T Get<T>(string name) where T: class
        {
            // The key is the resolution-specific prefix, a slash, and the lower-cased name, so
            // lookups are case-insensitive.
            string key = String.Format("{0}/{1}", bundlePath, name.ToLower());
            if (cachedAssetBundle != null && cachedAssetBundle.ContainsKey(key))
            {
                object asset = cachedAssetBundle[key];
                // The cast throws if the cached object is not a T.
                return (T)asset;
            }
            
            log.Error("Asset {0} not found in asset bundle {1} / {2}!", name, bundleName, BundleTheme);
            return null;
        }
    }
}
