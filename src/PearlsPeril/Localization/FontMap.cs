/*
 * Asset data that pairs each default TMP font with per-language override font keys and with the
 * shader to set on loaded override fonts; FontService loads it from resources by FONT_MAP_PATH.
 */
using TMPro;
using UnityEngine;

namespace PearlsPeril.Localization
{
    public class FontMap : ScriptableObject
    {
        public const string FONT_MAP_PATH = "FontMap";

        public FontMapping[] mappings;

        public Shader shader;
    }

    [System.Serializable]
    public class FontMapping
    {
        public TMP_FontAsset defaultFont;
        
        public OverrideFontKeyForLanguage[] overrideFontKeys;
    }

    [System.Serializable]
    public class OverrideFontKeyForLanguage
    {
        public AlsanorSystemLanguage language;

        /// <summary>
        /// Must equal the asset name of a TMP_FontAsset in that language's font bundle, because
        /// FontService looks fonts up by name.
        /// </summary>
        public string fontKey;
    }
}
