/*
 * Runs the language selection popup. On Start it fetches the localization service and registers
 * the background button and the panel with the popup base, turning destroy-on-close off. It then
 * fills the layout with one option per supported language, sorted by ISO code and labelled with
 * localized names. Clicking an option marks it selected, scrolls the list and switches the game
 * language if it differs. The current language is preselected through the same path while the list
 * is built. Disabling the panel dispatches closedSignal.
 */
using MinMVC;
using Alsanor.UnityFramework;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using System.Linq;
namespace PearlsPeril.Island
{
    public class LanguagePannelController : ClosePopupAbstract
    {
        [SerializeField]
        public GameObject languageOptionPrefab;
        [SerializeField]
        public GameObject verticalLayout;
        [SerializeField]
        public GameObject background;
        private LanguagePannelOptionItem currentSelected;
        private AlsanorSystemLanguage[] languages;
        private LocalizationService localizationService;

        public Alsanor.Signals.Signal closedSignal = new Alsanor.Signals.Signal();

        void Start()
        {
            localizationService = Context.Root.Get<LocalizationService>();
            SetupActiveBackground();
            SetupLanguagePannel();
        }

        void SetupActiveBackground()
        {
            SetDestroyOnClose(false);
            AddClickTarget(background.GetComponent<Button>());
            AddAffectedObject(gameObject);
        }

        void SetupLanguagePannel()
        {
            languages = SupportedLanguages.Languages;
            VerticalLayoutGroup verticalLayout = gameObject.GetComponentInChildren<VerticalLayoutGroup>();
            // Sorting before instantiation makes sibling order follow ISO code order, which
            // ScrollToItem relies on.
            languages = languages.OrderBy(l => l.ToIsoCode()).ToArray();


            foreach (AlsanorSystemLanguage lang in languages)
            {
                GameObject instance = Instantiate(languageOptionPrefab) as GameObject;
                LanguagePannelOptionItem languageOptionItemScript = instance.GetComponent<LanguagePannelOptionItem>();
                string langLabel = localizationService.GetText("language." + lang.ToIsoCode() + ".name");
                var languageOptionItemButton = languageOptionItemScript.GetComponentInChildren<Button>();
                // The lambda captures this iteration's option, so each button selects its own
                // item.
                languageOptionItemButton.onClick.AddListener(() => { OnLanguageButtonClick(languageOptionItemScript); });
                languageOptionItemScript.SetLanguage(lang);
                languageOptionItemScript.SetLabel(langLabel);
                instance.transform.SetParent(verticalLayout.gameObject.transform);
                // SetParent keeps the world transform by default, which can leave the row scaled
                // under the layout; resetting the scale avoids that.
                instance.GetComponent<RectTransform>().localScale = Vector3.one;
                instance.SetActive(true);

                if (lang == localizationService.Language)
                {
                    // Preselects the current language. Because it already matches, no language
                    // change is triggered.
                    OnLanguageButtonClick(languageOptionItemScript);
                }
            }
        }

        void OnDisable()
        {
            closedSignal.Dispatch();
        }

        public void ScrollToItem(RectTransform obj)
        {
            int l = languages.Length;
            int pos = 1;
            // Items past the middle scroll to the bottom (0) and the others to the top (1). With
            // 10 languages, sibling index 6 gives 0 and index 5 gives 1.
            if (obj.GetSiblingIndex() > l / 2)
            {
                pos = 0;
            }
            AlsanorDebug.Log((obj.GetSiblingIndex() + 1) / l);

            var scroll = gameObject.GetComponent<ScrollRect>();
            scroll.verticalNormalizedPosition = pos;

        }

        private void OnLanguageButtonClick(LanguagePannelOptionItem target)
        {
            // Clicking the already selected item, or a null target, does nothing.
            if (currentSelected == target || target == null) return;
            if (currentSelected != null)
                currentSelected.SetSelected(false);
            currentSelected = target;
            currentSelected.SetSelected(true);
            ScrollToItem(target.GetComponent<RectTransform>());
            if (target.language != localizationService.Language)
            {
                localizationService.ChangeLanguage(target.language);
                AlsanorDebug.Log("Change Language ", target.language);
            }

        }

    }
}
