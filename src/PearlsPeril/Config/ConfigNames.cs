/*
 * Holds the file names of config JSON documents; the two names containing {0} or {1} are format
 * patterns that need string.Format arguments before use.
 */
namespace PearlsPeril.Config {

    public static class ConfigNames {
        public const string DEFAULT_GAME_STATE   = "definitions_default_game_data_ios.json";
        public const string DAILY_PUZZLE_PATTERN = "dailypuzzle_{0}_v{1}.json";
        public const string FEATURES             = "features.json";
        public const string JOURNAL_PUZZLE       = "journal_puzzle.json";
        public const string MASTERY_MODIFIER     = "mastery_modifier_flash_{0}.json";
    }
}
