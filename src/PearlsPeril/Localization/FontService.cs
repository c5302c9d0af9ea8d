/*
 * Swaps in language-specific fallback fonts for TextMesh Pro. LoadFontsForLanguage loads the
 * FontMap once and undoes the previous language's changes by restoring removed glyphs and clearing
 * every default font's fallback list. Then, only if some mapping overrides the requested language,
 * it downloads that language's font bundle. Each override font gets the map's shader and is
 * attached as a fallback to its default font. Glyphs that both fonts share are cut from the
 * default font and recorded in a static table so the next call can put them back.
 */
using PearlsPeril.Shared;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.Downloads;
using Alsanor.MinMVC;
using Alsanor.Services.ErrorAnalytics;
using Alsanor.UguiExtensions.UnityResources;

namespace PearlsPeril.Localization
{
    public class FontService
    {
        [Inject]
        public PPDownloadService ppDownloadService;

        [Inject]
        public IUnityResources resources;

        [Inject]
        public IWooroutineRunner wooroutineRunner;

        /// <summary>
        /// Static, so removed glyphs are tracked across all FontService instances; keyed by the
        /// default font they were cut from.
        /// </summary>
        private static readonly Dictionary<TMP_FontAsset, List<TMP_Glyph>> RemovedGlyphs = new Dictionary<TMP_FontAsset, List<TMP_Glyph>>();

        private FontMap fontMap;

        public IEnumerator LoadFontsForLanguage(AlsanorSystemLanguage language)
        {
            // Loaded once and cached; a failed load stays null and is tried again on the next
            // call.
            fontMap = fontMap ?? resources.Load<FontMap>(FontMap.FONT_MAP_PATH);

            if (fontMap == null)
            {
                Log.Error("Failed to load font map!");
                yield break;
            }

            // Restoring must come before the new removals, otherwise glyphs cut for the previous
            // language would stay missing from the default fonts.
            ReEnableRemovedGlyphs();

            ClearPreviousFallbackFont();

            if(HasOverrideFontForLanguage(language))
            {
                yield return LoadFontsForLanguageRoutine(language);
            }
        }

        private bool HasOverrideFontForLanguage(AlsanorSystemLanguage language)
        {
            return fontMap.mappings.Any(x => x.overrideFontKeys.Any(y => y.language == language));
        }

        private void ClearPreviousFallbackFont()
        {
            foreach(var mapping in fontMap.mappings)
            {
                mapping.defaultFont.fallbackFontAssets.Clear();
            }
        }

        private IEnumerator LoadFontsForLanguageRoutine(AlsanorSystemLanguage userLanguage)
        {
            var loadFontRoutine = wooroutineRunner.StartWooroutine<Dictionary<string, TMP_FontAsset>>(LoadFontAssetsRoutine(userLanguage));
            yield return loadFontRoutine;
            var loadedFonts = loadFontRoutine.ReturnValue;

            foreach(var mapping in fontMap.mappings)
            {
                var defaultFont = mapping.defaultFont;
                var overrideTarget = mapping.overrideFontKeys.FirstOrDefault(x => x.language == userLanguage);

                if(overrideTarget == null)
                {
                    continue;
                }
                
                // Indexing throws if the bundle holds no font named by fontKey.
                var overrideFont = loadedFonts[overrideTarget.fontKey];
                overrideFont.material.shader = fontMap.shader;
                defaultFont.fallbackFontAssets.Add(overrideFont);

                RemoveGlyphsFromDefaultFont(defaultFont, overrideFont);
            }
        }

        private IEnumerator LoadFontAssetsRoutine(AlsanorSystemLanguage language)
        {
            // Example: German gives the bundle name "locale/german.fonts".
            var fontBundleName = $"locale/{language.ToString().ToLower()}.fonts";

            var fontRequest = ppDownloadService.LoadAssets(fontBundleName.YieldOnItem(),
                true, true, AssetVersionMode.UseServerVersionPrimarily);
            yield return fontRequest;

            var fontAssetBundleRequest = fontRequest.GetAssetBundle(fontBundleName).LoadAllAssetsAsync();
            yield return fontAssetBundleRequest;

            // The name-to-font dictionary is yielded last as the routine's result, which
            // LoadFontsForLanguageRoutine reads through ReturnValue; two assets with the same name
            // would make ToDictionary throw.
            yield return fontAssetBundleRequest.allAssets
                .Where(a => a is TMP_FontAsset)
                .Cast<TMP_FontAsset>()
                .ToDictionary(f => f.name, f => f);
        }

        /// <summary>
        /// Characters that are contained in both the default font AND the fallback font take precedence from the default font, 
        /// which means that the special character won't be displayed and we need to remove those from the default font to force TMP to take it from the fallback font
        /// </summary>
        /// <param name="defaultFont">cutting the chars from this font</param>
        /// <param name="overrideFont">falling back to this one</param>
        private static void RemoveGlyphsFromDefaultFont(TMP_FontAsset defaultFont, TMP_FontAsset overrideFont)
        {
            var matchingGlyphs = new List<TMP_Glyph>();
            // Recorded before removal so that ReEnableRemovedGlyphs can put these glyphs back on
            // the next language load.
            RemovedGlyphs[defaultFont] = matchingGlyphs;

            foreach (var glyph in defaultFont.characterDictionary.Values)
            {
                //space or \n... we don't want to replace those!
                if (glyph.id == 32) continue;
                if (glyph.id == 10) continue;

                if (overrideFont.characterDictionary.ContainsKey(glyph.id))
                {
                    matchingGlyphs.Add(glyph);
                }
            }

            // Removing by id leaves the override font as the only source for those characters, so
            // TMP draws them from the fallback.
            defaultFont.characterDictionary.RemoveAll(matchingGlyphs.Select(g => g.id));
        }

        private static void ReEnableRemovedGlyphs()
        {
            foreach(var removedGlyphsPerFont in RemovedGlyphs)
            {
                foreach(var glyph in removedGlyphsPerFont.Value)
                {
                    // Writes each glyph back under its id; the table is then cleared so each glyph
                    // is restored only once.
                    removedGlyphsPerFont.Key.characterDictionary[glyph.id] = glyph;
                }
            }

            RemovedGlyphs.Clear();
        }
    }
}
