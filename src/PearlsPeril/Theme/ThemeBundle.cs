/*
 * Wraps a loaded theme asset bundle by loading every asset up front into a dictionary keyed by the
 * lowercased asset name. Init must run before GetSprite, because it records the theme id and
 * bundle name and builds the lookup folder from the device resolution. Lookups prepend that folder
 * to the lowercased name, so a name N resolves to "assets/content/themes/<resolution>/n". A miss
 * logs an error and returns null.
 */
namespace PearlsPeril.Theme
{
  using System;
  using System.Collections.Generic;
  using PearlsPeril.Logging;
  using PearlsPeril.Shared;
  using UnityEngine;
  using Alsanor.MinMVC;

  public class ThemeBundle : IDisposable
  {
    /// <summary>
    /// Theme name...ex: xmas
    /// </summary>
    public string BundleTheme
    {
      get;
      private set;
    }

    [Inject] public ILog log;

    private const string BUNDLE_BASE_PATH = "assets/content/themes/";
    private string bundleName;
    private string bundlePath;
    private Dictionary<string, object> cachedAssetBundle = new Dictionary<string, object>();

    public void Dispose()
    {
      // After Dispose every lookup misses and logs an error until Init rebuilds the cache.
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
      var bundleNames = assetBundle.GetAllAssetNames();
      if (cachedAssetBundle == null)
        cachedAssetBundle = new Dictionary<string, object>();

      foreach (var asset in bundleNames)
      {
        UnityEngine.Object loaded = assetBundle.LoadAsset(asset);
        // Image assets are cached as their sprite sub-asset when one exists.
        cachedAssetBundle[asset.ToLower()] = loaded is Texture2D ? assetBundle.LoadAsset<Sprite>(asset) ?? loaded : loaded;
      }
    }

    public Sprite GetSprite(string spriteName)
    {
      return Get<Sprite>(spriteName);
    }

    private T Get<T>(string name)
    {
      var path = $"{bundlePath}/{name.ToLower()}";
      if (cachedAssetBundle != null && cachedAssetBundle.ContainsKey(path))
      {
        // The stored object must be a T; a mismatched type throws here instead of returning
        // default.
        return (T) cachedAssetBundle[path];
      }
      var msg = $"Asset {name} not found in asset bundle {bundleName} / {BundleTheme}!";
      log.Error(msg);
      return default(T);
    }
  }
}
