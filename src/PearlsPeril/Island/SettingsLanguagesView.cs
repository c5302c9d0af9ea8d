/*
 * Fills a toggle group with one option per supported language and switches the game language when
 * the selection changes. The languages are sorted by ISO code. Each option is created from the
 * prefab, labelled with its capitalised code, placed under the container and marked selected if it
 * is the current language. The change listener is attached only after every option exists and has
 * its initial selection.
 */
using System;
using System.Linq;
using PearlsPeril.Localization;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    public class SettingsLanguagesView : ContextBehaviour
    {
        [SerializeField] private GameObject container;
        [SerializeField] private LanguagePanelOptionItem languageOptionPrefab;

        [Inject] public ILocalizationService localizationService;

        /// <summary>
        /// Holds the sorted supported languages, in the same order as the options under the
        /// container.
        /// </summary>
        private AlsanorSystemLanguage[] languages;

        private void Awake()
        {
            Context.Inject(this);
            SetupLanguagePannel();
        }

        private void SetupLanguagePannel()
        {
            ToggleGroup toggleGroup = container.GetComponent<ToggleGroup>();

            languages = SupportedLanguages.Languages;

            // Sorting by ISO code fixes the display order, whatever order SupportedLanguages
            // returns.
            languages = languages
                .OrderBy(AlsanorSystemLanguageExtensions.ToIsoCode)
                .ToArray();

            foreach (var language in languages)
            {
                var obj = Instantiate(languageOptionPrefab).gameObject;
                var item = obj.GetComponent<LanguagePanelOptionItem>();
                var lanIso = language.ToIsoCode();

                obj.name = $"Language {language.ToIsoCode().ToUpper()}";

                item.SetLanguage(language);
                item.SetLabel(lanIso.FirstCharToUpper());
                obj.GetComponent<Toggle>().group = toggleGroup;
                // SetParent keeps the world transform by default, which can change the local
                // scale. The next line resets it to one so each option keeps its prefab size.
                obj.transform.SetParent(container.gameObject.transform);
                obj.GetComponent<RectTransform>().localScale = Vector3.one;
                obj.SetActive(true);

                item.SetSelected(language == localizationService.Language);
            }

            // Added after the loop, so the initial SetSelected calls above happen before any
            // handler is attached.
            toggleGroup.AddChangedListener(OnGroupChanged);
        }

        private void OnGroupChanged(Toggle toggle)
        {
            // Reads the language from the LanguagePanelOptionItem on the toggle that changed, as
            // set through SetLanguage during setup.
            AlsanorSystemLanguage newLanguage = toggle.GetComponent<LanguagePanelOptionItem>().language;
            localizationService.ChangeLanguage(newLanguage);
        }
    }
}
