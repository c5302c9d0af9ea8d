/*
 * Declares the holder of GameStateData, which is set up from a StartResponseData and replaced
 * through Update, plus the prestige needed to unlock scenes.
 */
namespace PearlsPeril.GameStateServices {
    using GameState;

    public interface IGameStateService {
        GameStateData GameData { get; }

        void Init(StartResponseData startResponseData);

        void Update(GameStateData gameStateData);

        int UserPrestigeToUnlockScenes { get; }
    }
}
