/*
 * Holds a fixed list of the fifteen AlsanorSystemLanguage values treated as supported, with
 * English first.
 */
namespace PearlsPeril.Localization
{
    public static class SupportedLanguages
    {
        private static readonly AlsanorSystemLanguage[] languages = new AlsanorSystemLanguage[]
        {            
            AlsanorSystemLanguage.English,
            AlsanorSystemLanguage.German,
            AlsanorSystemLanguage.French,
            AlsanorSystemLanguage.Italian,
            AlsanorSystemLanguage.Spanish,
            AlsanorSystemLanguage.Portuguese,
            AlsanorSystemLanguage.Turkish,
            AlsanorSystemLanguage.Dutch,
            AlsanorSystemLanguage.Polish,
            AlsanorSystemLanguage.Norwegian,
            AlsanorSystemLanguage.Swedish,
            AlsanorSystemLanguage.Danish,
            AlsanorSystemLanguage.Japanese,
            AlsanorSystemLanguage.Russian,
            AlsanorSystemLanguage.Korean
        };

        /// <summary>
        /// Returns the shared array itself, not a copy, so writing an element through it changes
        /// what every other caller sees.
        /// </summary>
        public static AlsanorSystemLanguage[] Languages
        {
            get { return languages; }
        }
    }
}
