/*
 * Keeps the current GameStateData together with the start response it arrived with. Init and
 * Update both replace GameData and then copy the purchase, activity segment, A/B test, install-age
 * and spend fields from the stored start response onto it. Init must run before Update, because
 * UpdateExtraData reads the stored response.
 */
using PearlsPeril.GameState;

namespace PearlsPeril.GameStateServices
{
    public class GameStateService : IGameStateService
    {
        public GameStateData GameData { get; private set; }

        StartResponseData startResponseData;

        public void Init(StartResponseData startResponseData)
        {
            this.startResponseData = startResponseData;
            GameData = startResponseData.user;
            UpdateExtraData();
        }

        public void Update(GameStateData gameStateData)
        {
            GameData = gameStateData;
            // Each later snapshot gets the start response's values copied over it, replacing
            // whatever those fields held.
            UpdateExtraData();
        }

        public int UserPrestigeToUnlockScenes
        {
            get
            {
                // After a progression reset, scene unlocks use the highest prestige reached
                // instead of the current value.
                return !GameData.HasResetProgression ? GameData.prestige : GameData.max_prestige;
            }
        }

        void UpdateExtraData()
        {
            GameData.last_purchase = startResponseData.last_purchase;
            GameData.activity_segment = startResponseData.activity_segment;
            GameData.ab_tests = startResponseData.ab_tests;
            GameData.days_since_install = startResponseData.days_since_install;
            GameData.money_spent_total = startResponseData.money_spent_total;
        }
    }
}
