/*
 * Maps a Facebook locale string to a game language by its two-letter language prefix, falling back
 * to a default supplied by the caller.
 */
using PearlsPeril.Shared;
using System.Collections.Generic;

namespace PearlsPeril.Localization
{
    public class FacebookPreferedUserLanguage
    {
        private static readonly Dictionary<string, AlsanorSystemLanguage> facebookLocaleToLanguage = new Dictionary<string, AlsanorSystemLanguage>
        {
            { "en", AlsanorSystemLanguage.English },
            { "de", AlsanorSystemLanguage.German },
            { "fr", AlsanorSystemLanguage.French },
            { "it", AlsanorSystemLanguage.Italian },
            { "es", AlsanorSystemLanguage.Spanish },
            { "pt", AlsanorSystemLanguage.Portuguese },
            { "tr", AlsanorSystemLanguage.Turkish },
            { "nl", AlsanorSystemLanguage.Dutch },
            { "pl", AlsanorSystemLanguage.Polish },
            { "no", AlsanorSystemLanguage.Norwegian },
            { "sv", AlsanorSystemLanguage.Swedish },
            { "da", AlsanorSystemLanguage.Danish },
            { "ja", AlsanorSystemLanguage.Japanese },
            { "ru", AlsanorSystemLanguage.Russian },
            { "ko", AlsanorSystemLanguage.Korean }
        };

        public AlsanorSystemLanguage GetLanguageForFBLocale(string fbLocale, AlsanorSystemLanguage defaultLanguage)
        {
            if (!fbLocale.IsNullOrEmpty())
            {
                // Only the first two characters count, so "pt_BR" and "pt_PT" both give
                // Portuguese; a one-character locale makes Substring throw.
                var key = fbLocale.Substring(0, 2);

                if (facebookLocaleToLanguage.ContainsKey(key))
                {
                    return facebookLocaleToLanguage[key];
                }
            }

            // Reached for null or empty locales and for prefixes not in the table, such as "zh".
            return defaultLanguage;
        }
    }
}
