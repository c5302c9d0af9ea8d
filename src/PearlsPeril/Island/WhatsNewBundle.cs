/*
 * Holds the contents of a downloaded "what's new" asset bundle for one theme, so they stay usable
 * after the bundle itself is unloaded. Init copies every asset into a cache keyed by lowercase
 * name, then reads the text table for the language and the page config from that cache. GetText
 * resolves a page key through the bundle's table and then through the localization service. Get
 * looks assets up by path. After Dispose, every lookup logs an error and returns the default.
 */
using System;
using System.Collections.Generic;
using PearlsPeril.Localization;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using Alsanor.MinMVC;
using UnityEngine;
using Object = UnityEngine.Object;

namespace PearlsPeril.Island
{
	public class WhatsNewBundle : IDisposable
	{
		[Inject]
		public ILocalizationService localizationService;

		[Inject]
		public ILog log;

		public const string MAIN_IMAGE = "whats_new-main.png";
		public const string LOCALE_PREFIX = "whats_new";
		public const string CONFIG_FILE = "whats_new-config.json";
		public const string LOCALE_FILE = "texts-{0}.json";

		private const string BUNDLE_BASE_PATH = "assets/content/whats_new/";
		private string bundleName;
		private string bundlePath;

		private Dictionary<string, object> cachedAssetBundle = new Dictionary<string, object>();
		private Dictionary<string, string> localizationStrings;

		#region Initialization

		public WhatsNewBundle() { }

		public string BundleTheme { get; private set; }
		public WhatsNewBundledConfig Config { get; private set; }

		public void Init(string theme, AssetBundle assetBundle, string language)
		{
			BundleTheme = theme;
			bundleName = assetBundle.name;
			// Get prefixes every asset name with this path, so it must be set before the lookups
			// below.
			bundlePath = BUNDLE_BASE_PATH + PearlsPeril.Shared.PPAdapters.Device.Resolution;

			CacheAssetBundleContent(assetBundle);

			// Load localization file:
			string localJson = Get<TextAsset>(string.Format(LOCALE_FILE, language)).text;
			localizationStrings = PearlsPeril.Shared.PPAdapters.Json.ToObject<Dictionary<string, string>>(localJson);

			string configJson = Get<TextAsset>(CONFIG_FILE).text;
			Config = PearlsPeril.Shared.PPAdapters.Json.ToObject<WhatsNewBundledConfig>(configJson);
		}

		public void Dispose()
		{
			cachedAssetBundle = null;
			localizationStrings = null;
		}

		#endregion

		#region Data Accessors

		private void CacheAssetBundleContent(AssetBundle assetBundle)
		{
			string[] names = assetBundle.GetAllAssetNames();

			if (cachedAssetBundle == null)
			{ 
				cachedAssetBundle = new Dictionary<string, object>();
			}

			foreach (var name in names)
			{
				Object asset = assetBundle.LoadAsset(name);
				// Image assets are cached as their sprite sub-asset when one exists.
				cachedAssetBundle[name.ToLower()] = asset is Texture2D ? assetBundle.LoadAsset<Sprite>(name) ?? asset : asset;
			}
		}

		public string GetText(string textKey)
		{
			string valueKey = string.Empty;
			// For theme "spring" and key "title", the lookup key is "whats_new.spring.title". The
			// value found there is itself a localization key.
			string key = string.Format("{0}.{1}.{2}", LOCALE_PREFIX, BundleTheme, textKey);

			if (localizationStrings.ContainsKey(key))
			{
				valueKey = localizationStrings[key];
			}
			else
			{
				// On a miss, the error is logged and the empty string is passed on to the
				// localization service.
				string errorMessage = string.Format("Text {0} not found in text asset of bundle {1} / {2}!", textKey, bundleName, BundleTheme);
				log.Error(errorMessage);
			}

			return localizationService.GetText(valueKey);
		}

		public UnityEngine.Sprite GetSprite(string spriteName)
		{
			return Get<UnityEngine.Sprite>(spriteName);
		}

		private T Get<T>(string name)
		{
			// Names are lowercased to match the cache keys, so "Whats_New-Main.png" is looked up
			// as "<bundlePath>/whats_new-main.png".
			string assetKey = string.Format("{0}/{1}", bundlePath, name.ToLower());

			if (cachedAssetBundle != null && cachedAssetBundle.ContainsKey(assetKey))
			{
				// The cast throws if the cached object has another type, for example a texture
				// that was cached without a sprite.
				return (T)cachedAssetBundle[assetKey];
			}

			string errorMessage = string.Format("Asset {0} not found in asset bundle {1} / {2}!", name, bundleName, BundleTheme);
			log.Error(errorMessage);
			return default(T);
		}

		#endregion
	}
}
