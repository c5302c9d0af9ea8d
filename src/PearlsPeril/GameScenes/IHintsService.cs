/*
 * Declares the hints service: feature and automated-hint flags, a signal and timer for automated
 * hints, and cooldown lookups. It also takes notifications when a game starts, an item is found
 * and the game is over.
 */
namespace PearlsPeril.GameScenes {

    using HOScene;
    using Shared;
    using Config;
    using Alsanor.Signals;

    public interface IHintsService {
        bool IsFeatureEnabled { get; }
        bool IsAutomatedHintsEnabled { get; }
        PPSignal ShowAutomatedHint { get; }
        UnityTimer AutomatedHintTimer { get; }

        /// <summary>
        /// Three overloads narrow the cooldown lookup, adding first a chapter id and then a badge
        /// count.
        /// </summary>
        float GetCooldown(HOSceneType gameType, HintType hintType);
        float GetCooldown(HOSceneType gameType, HintType hintType, int chapterId);
        float GetCooldown(HOSceneType gameType, HintType hintType, int chapterId, int badgeCount);

        void OnFoundItem(AssetBundleHOItem item);
        void OnGameStart(HOSceneType gameType, HOSceneModel hoSceneModel);
        void OnGameOver();
        void EnableInactivityTimer(bool enable);
    }
}
