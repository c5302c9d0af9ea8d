using System.Collections.Generic;
using System.Linq;

namespace PearlsPeril.GameState
{
    /// <summary>
    /// AB tests state; A global dictionary containing the current AB test assignments.
    /// Extension methods provided to support convenience getter methods for expected and currently
    /// used AB tests.
    /// </summary>
    public class ABTestsState : Dictionary<string, string>
    {
        public const string DEFAULT_NAME = "default";

        public const string TEO_AB_TEST_NAME = "targeted_energy_offers";
        public const string TOURNAMENT_VIDEO_ADS = "tournament_ads";
        public const string BOOSTER_TOKENS = "extra_rewards";
        public const string DAILY_DEALS = "daily_deals";
        public const string AUTOMATED_HINTS = "hints";

        

        /// <summary>
        /// Returns a value indicating whether the user has been assigned to a test, as indicated by contains the given <paramref name="testName"/>, and the test assignment is not the @default test.
        /// </summary>
        /// <returns><c>true</c>, if test was hased, <c>false</c> otherwise.</returns>
        /// <param name="testName">Test name.</param>
        public bool HasTest(string testName)
        {
            // A test mapped to "default" counts as not assigned, like a missing key.
            return Keys.Contains(testName) && this[testName] != DEFAULT_NAME;
        }

        /// <summary>
        /// Returns a new dictionary. Changing it does not change the assignments.
        /// </summary>
        public Dictionary<string, string> ActiveTests()
        {
            var result = new Dictionary<string, string>();
            foreach (var pair in this)
            {
                if (HasTest(pair.Key))
                {
                    result[pair.Key] = pair.Value;
                }
            }

            return result;
        }
    }
}
