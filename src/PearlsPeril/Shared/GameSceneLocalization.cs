/*
 * Reads a scene's localized item and prologue texts from a JSON text asset in the localization
 * bundle, trying the requested language first and then English.
 */
namespace PearlsPeril.Shared
{
    using System.Resources;
    using UnityEngine;
    using Newtonsoft.Json;

    public class GameSceneLocalization
    {
        public LocalizedDictionary items;
        public LocalizedDictionary prologue;

        public static GameSceneLocalization CreateWithAssetBundle(AssetBundle localizationAssetBundle, string sceneId, string languageTwoLetterCode)
        {
            var result = RetrieveLocalizationFromAssetBundle(localizationAssetBundle, sceneId, languageTwoLetterCode);

            // A null result means the bundle holds no text asset for that language. If English is
            // missing as well, null is returned to the caller.
            if (result == null)
            {
                Debug.LogWarning("No localization for language " + languageTwoLetterCode + " in scene " + sceneId + ". Falling back to Default.");
                result = RetrieveLocalizationFromAssetBundle(localizationAssetBundle, sceneId, AlsanorSystemLanguage.English.ToTwoLetterIsoCode());
            }

            return result;
        }
        
        private static GameSceneLocalization RetrieveLocalizationFromAssetBundle(AssetBundle localizationAssetBundle, 
            string sceneId, string languageTwoLetterCode)
        {
            // Example: scene s1 with code de looks for assets/content/s1/locale/de.json.
            var languageAssetPath = string.Format("assets/content/{0}/locale/{1}.json", sceneId, languageTwoLetterCode);
            
            // The as cast gives null both for a missing asset and for an asset that is not a
            // TextAsset.
            var asset = localizationAssetBundle.LoadAsset(languageAssetPath) as TextAsset;
            
            if (asset == null)
            {
                return null;
            }

            return PPAdapters.Json.ToObject<GameSceneLocalization>(asset.text); ;
        }
    }
}
