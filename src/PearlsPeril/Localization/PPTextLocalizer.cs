/*
 * Supplies the TextMeshPro localizer base with text, keys and culture from the localization
 * service in the shared context, and redraws through Refresh when the language changes.
 */
using System.Collections.Generic;
using System.Globalization;

namespace PearlsPeril.Localization
{
    public class PPTextLocalizer : ATextMeshProLocalizer
    {
        public PPTextLocalizer()
        {
        }

        private ILocalizationService localizationService
        {
            // Looked up from the context on every access, so no service reference is kept between
            // calls.
            get { return PearlsPeril.Shared.ContextBehaviour.Context.Get<ILocalizationService>(); }
        }

        public override CultureInfo CultureInfo
        {
            get { return localizationService.GetCultureInfo(); }
        }

        protected override string GetText(string key)
        {
            // Until the service is initialized, every key gives an empty string and no lookup is
            // made.
            if (!localizationService.IsInitialized) {
                return string.Empty;
            }

            var locaStr = localizationService.GetText(key);
            // When upperCase is set, the text is uppercased using the service's culture.
            return upperCase ? PearlsPeril.Shared.StringExtensions.ToLocalUpper(locaStr, CultureInfo) : locaStr;
        }

        public override List<string> GetAvailableKeys()
        {
            return localizationService.GetKeys();
        }

        protected override void AddLanguageChangedListener()
        {
            LocalizationService.LanguageChanged += Refresh;
        }

        protected override void RemoveLanguageChangedListener()
        {
            // Removes the same Refresh handler that the add method subscribes.
            LocalizationService.LanguageChanged -= Refresh;
        }
    }
}
