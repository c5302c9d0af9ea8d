/*
 * Offers the speed-up popup for a long upgrade when the player is close to unlocking the next
 * scene. Every check must pass: at least chapter 3 unlocked, progression not reset, and a complete
 * timer over five minutes. The next upgrade level must also give at least the prestige still
 * needed for the next scene, and the stored next offer time must have passed. The popup scene is
 * loaded and shown for the item only once its initialization completes.
 */
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;
using StringExtensions = PearlsPeril.Shared.StringExtensions;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;

namespace PearlsPeril.Island.IsoItems
{
    public class ShowUpgradeSpeedUpPopup
    {
        /// <summary>
        /// 5 × 60 × 1000 = 300000 ms; the timer must be strictly longer.
        /// </summary>
        const int MIN_COMPLETE_TIMER_MS = 5 * 60 * 1000; // 5 min
        const int MIN_CHAPTER_UNLOCKED = 3;

        [Inject]
        public ISceneManager sceneManager;

        [Inject]
        public IPPTime ppTime;

        [Inject]
        public IGameStateService gameStateService;

        [Inject]
        public ISceneService sceneService;

        [Inject]
        public IPlayerPrefsService playerPrefsService;

        public void Execute(IsoItem isoItem)
        {
            if (!HasMetChapterConstraint() || gameStateService.GameData.HasResetProgression || !DoesUpgradeTimeExceedConstraint(isoItem))
            {
                return;
            }

            if (HasSceneToUnlock(isoItem) && IsTimeToShow())
            {
                // The scene is loaded and awaited, and the item is shown only in the completion
                // callback, once the root exists.
                sceneManager.LoadSceneAndAwaitInitialization<SpeedUpConstructionUIRoot>().OnComplete += (rootWoo) => { rootWoo.ReturnValue.Show(isoItem); };
            }
        }

        static bool DoesUpgradeTimeExceedConstraint(IsoItem isoItem)
        {
            return isoItem.Config.complete_timer > MIN_COMPLETE_TIMER_MS;
        }

        bool HasMetChapterConstraint()
        {
            return sceneService.LastUnlockedChapterNumber >= MIN_CHAPTER_UNLOCKED;
        }

        bool HasSceneToUnlock(IsoItem isoItem)
        {
            var nextSceneIdToUnlock = sceneService.GetNextSceneIdToUnlock();
            // No next scene means nothing to unlock, so no popup.
            if (nextSceneIdToUnlock.IsNullOrEmpty())
            {
                return false;
            }

            var valueToNextScene = sceneService.CalculateValueToUnlockScene(
                SceneService.GetChapterNumber(nextSceneIdToUnlock),
                SceneService.GetSceneNumber(nextSceneIdToUnlock)
            );

            // True when the prestige for the next level covers what is still needed. Example: 100
            // needed, next level gives 120 gives true; gives 80 gives false; 0 needed gives false.
            return valueToNextScene > 0 && !(isoItem.Config.GetPrestigeForLevel(isoItem.Level + 1) < valueToNextScene);
        }

        bool IsTimeToShow()
        {
            SpeedupOfferInfo offerInfo = playerPrefsService.Data.speedUpOfferInfo;
            // Strictly earlier than now; an offer time equal to now does not show.
            return offerInfo.nextOfferTime < ppTime.UtcNow;
        }
    }
}
