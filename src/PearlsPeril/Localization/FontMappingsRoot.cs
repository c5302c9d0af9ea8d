/*
 * Downloads the Japanese font bundle. For each mapping, the default font's fallbacks are replaced
 * by its Japanese font, which also gets the serialized shader. Every glyph that the Japanese font
 * also has is removed from the default font, except space and line break, so those characters
 * render through the fallback. The removed glyphs and the old fallback lists are kept so
 * ReEnableRemovedGlyphs can put them back. The scene then unloads itself.
 */
namespace PearlsPeril.Localization
{
	using UnityEngine;
	using PearlsPeril.Shared;
	using Alsanor.Coroutines;
	using System.Collections;
	using MinMVC;
	using TMPro;
	using System.Collections.Generic;
	using System.Linq;

	public class FontMappingsRoot : ASceneRoot
	{
		[SerializeField] private FontMapping[] mappings;
		[SerializeField] private Shader shader;
		
		[Inject] public PPDownloadService dls;

		/// <summary>
		/// Static, so the saved data outlives this scene's unload and can still be used by
		/// ReEnableRemovedGlyphs.
		/// </summary>
		private static Dictionary<TMP_FontAsset, List<TMP_Glyph>> removedGlyphs = new Dictionary<TMP_FontAsset, List<TMP_Glyph>>();
		private static Dictionary<TMP_FontAsset, List<TMP_FontAsset>> removedFallbackFonts = new Dictionary<TMP_FontAsset, List<TMP_FontAsset>>();

		protected override IEnumerator GoRoutine()
		{
			Dictionary<string, TMP_FontAsset> japaneseFonts = null;
			{
				var fontRequest = dls.LoadAssets(global::EnumerableExtensions.Yield("locale/japanese.fonts"), true, true, AssetVersionMode.UseServerVersionPrimarily);
				yield return fontRequest;

				var fontAssetBundleRequest = fontRequest.GetAssetBundle("locale/japanese.fonts").LoadAllAssetsAsync();
				yield return fontAssetBundleRequest;
				japaneseFonts = fontAssetBundleRequest.allAssets.Where(a=>a is TMP_FontAsset).Cast<TMP_FontAsset>().ToDictionary(f => f.name, f => f) ;
			}

			//clear fallback fonts
			foreach (var mapping in mappings)
			{
				// The original fallback list is copied before it is cleared, so it can be restored
				// later.
				removedFallbackFonts[mapping.defaultFont] = new List<TMP_FontAsset>(mapping.defaultFont.fallbackFontAssets);
				mapping.defaultFont.fallbackFontAssets.Clear();
			}

			//use japanese fonts as fallback and remove the glyphs they also contain from the default fonts
			foreach (var mapping in mappings)
			{
				var defaultFont = mapping.defaultFont;
				// Each mapping must have a Japanese override whose key names a font in the bundle;
				// otherwise First or the dictionary lookup throws.
				var jpFontKey = mapping.overrideFontKeys.First(o => o.language == AlsanorSystemLanguage.Japanese).fontKey;
				var jpFont = japaneseFonts[jpFontKey];

				jpFont.material.shader = shader;
				defaultFont.fallbackFontAssets.Add(jpFont);

				var glyphs = new List<TMP_Glyph>();
				removedGlyphs[defaultFont] = glyphs;

				foreach (var glyph in defaultFont.characterDictionary.Values)
				{
					if(glyph.id == 0x20) continue; // ignore spaces
					if(glyph.id == 0xA) continue; //ignore linebreaks
					if(jpFont.characterDictionary.ContainsKey(glyph.id))
						glyphs.Add(glyph);
				}
				// Glyphs are removed only after the loop, because changing the dictionary while
				// enumerating it would throw.
				defaultFont.characterDictionary.RemoveAll(glyphs.Select(g => g.id));
			}

			Alsanor.UnityFramework.SceneManager.Unload<FontMappingsRoot>();
		}

		public static void ReEnableRemovedGlyphs()
		{
			foreach (var pair in removedGlyphs)
			{
				foreach (var glyph in pair.Value)
				{
					// Each saved glyph goes back under its own id, undoing the removal in
					// GoRoutine.
					pair.Key.characterDictionary[glyph.id] = glyph;
				}
			}
			removedGlyphs.Clear();

			foreach (var pair in removedFallbackFonts)
			{
				// Clearing first and then adding the saved list restores the original fallback
				// order, without the Japanese font.
				pair.Key.fallbackFontAssets.Clear();
				pair.Key.fallbackFontAssets.AddRange(pair.Value);
			}
			removedFallbackFonts.Clear();
		}
	}
}
