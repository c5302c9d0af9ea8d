/*
 * Wraps one downloaded event asset bundle. Init copies every asset into a cache keyed by lowercase
 * path, reads the language's text table from that cache, and points the TextMeshPro event sprite
 * asset at the bundle's icon sheet before registering it. After that, sprites and localized texts
 * are served from the cache, so the bundle itself can be unloaded. Missing assets or text keys are
 * logged as errors and yield null or an empty string. Destroy drops both caches.
 */
using System;
using System.Collections.Generic;
using PearlsPeril.Localization;
using PearlsPeril.Logging;
using TMPro;
using UnityEngine;
using static PearlsPeril.Shared.PPAdapters;
using Alsanor.MinMVC;

namespace PearlsPeril.Events
{
    public class EventBundle
    {
        public const string TMP_EVENT_SPRITE_ASSET = "EventSpriteAsset";
        public const string MAIN_ICON_SMALL = "ev-main-icon-small.png";
        public const string MAIN_ICON_SCENE_START = "ev-main-icon-scene-start.png";
        public const string POPUP_FRAME = "ev-popup-frame.png";
        public const string MAIN_ICON = "ev-main-icon.png";
        public const string CHARACTER = "ev-character.png";
        public const string MAIN_ICON_SQUARED = "ev-main-icon-squared";
        public const string ITEM_ICON_PATTERN = "ev-item-icon-{0}.png";
        public const string REWARD_TOP_FRAME = "ev-reward-top-frame.png";
        public const string REWARD_POPUP_FRAME = "ev-reward-popup-frame.png";
        public const string MAIN_ISLAND_ICON = "ev-main-island-icon.png";
        const string TMP_FONT_ICON = "tmp_fonticon.png";

        [Inject] public ILocalizationService localizationService;
        [Inject] public ILog log;

        string bundleName;
        string bundleTheme;
        /// <summary>
        /// Keys are full asset paths in lower case, matching the paths that Get builds.
        /// </summary>
        Dictionary<string, object> cachedAssetBundle = new Dictionary<string, object>();
        Dictionary<string, string> localizationStrings;

        public EventBundle() {}

        /// <summary>
        /// Order matters: the cache must be filled before the text table is looked up, because Get
        /// reads only from the cache. The text asset is named "texts-" plus the language code, e.g.
        /// "texts-en.json".
        /// </summary>
        public void Init(string theme, AssetBundle loadedAssetBundle, string language, TMP_SpriteAsset spriteAsset)
        {
            bundleTheme = theme;
            bundleName = loadedAssetBundle.name;
            CacheAssetBundleContent(loadedAssetBundle);

            var textsJSONTakt = Get<TextAsset>("texts-" + language + ".json");
            string jsonString = textsJSONTakt.text;
            localizationStrings = Json.ToObject<Dictionary<string, string>>(jsonString);

            // Post process TMP_SpriteAsset
            // Necessary because assets are lost if asset bundles are reloaded otherwise
            spriteAsset.spriteSheet = loadedAssetBundle.LoadAsset<Sprite>(TMP_FONT_ICON).texture;
            spriteAsset.material.mainTexture = spriteAsset.spriteSheet;
            MaterialReferenceManager.AddSpriteAsset(spriteAsset);
        }

        /// <summary>
        /// Only releases the references; GetText and GetSprite need the caches, so they must not be
        /// called afterwards.
        /// </summary>
        public void Destroy()
        {
            cachedAssetBundle = null;
            localizationStrings = null;
        }

        /// <summary>
        /// Loads every asset eagerly because the service unloads the bundle with Unload(false)
        /// right after Init, which keeps already loaded objects alive; later lookups never touch
        /// the bundle.
        /// </summary>
        void CacheAssetBundleContent(AssetBundle loadedAssetBundle)
        {
            string[] names = loadedAssetBundle.GetAllAssetNames();
            foreach (var name in names)
            {
                UnityEngine.Object asset = loadedAssetBundle.LoadAsset(name);
                if (asset is Texture2D)
                {
                    // Image assets are cached as their sprite sub-asset when one exists.
                    Sprite sprite = loadedAssetBundle.LoadAsset<Sprite>(name);
                    if (sprite != null)
                    {
                        asset = sprite;
                    }
                }
                cachedAssetBundle[name.ToLower()] = asset;
            }
        }

        /// <summary>
        /// Prefixes the key with the theme, e.g. "title" in theme "winter" becomes
        /// "events.winter.title"; a missing key still goes through FormatText, with an empty
        /// string.
        /// </summary>
        public string GetText(string textKey)
        {
            string result = string.Empty;
            string fullTextKey =
                string.Format("events.{0}.{1}", bundleTheme, textKey);
            if (localizationStrings.ContainsKey(fullTextKey))
            {
                result = localizationStrings[fullTextKey];          
            }
            else
            {
                string warning =
                string.Format("Text {0} not found in text asset of bundle {1} / {2}!", textKey, bundleName, bundleTheme);
                log.Error(warning);
                
            }
            return localizationService.FormatText(result);
        }

        public Sprite GetSprite(string spriteName)
        {
            return Get<Sprite>(spriteName);
        }

        /// <summary>
        /// Builds the lowercased path from the device resolution, e.g. "ev-main-icon.png" becomes
        /// "assets/content/events/&lt;resolution&gt;/ev-main-icon.png", then casts the cached
        /// object to T. Textures were replaced by their sprites during caching, so Sprite lookups
        /// succeed for images.
        /// </summary>
        T Get<T>(string name)
        {
            string path = string.Format("assets/content/events/{0}/{1}", Device.Resolution, name).ToLower();
            if (cachedAssetBundle.ContainsKey(path))
            {
                return (T) cachedAssetBundle[path];
            }
            else
            {
                string warning =
                    string.Format("Asset {0} not found in asset bundle {1} / {2}!", name, bundleName, bundleTheme);
                log.Error(warning);
            }
            return default(T);
        }
    }
}
