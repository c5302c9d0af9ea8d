/*
 * Decides whether starting an item upgrade should offer the construction speed-up popup. Early
 * players, reset progressions and short timers are skipped. Otherwise the popup shows only when
 * the upgrade's next-level prestige reaches what the next scene needs and the stored next offer
 * time has passed.
 */
using MinMVC;
using PearlsPeril;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Island;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.UnityFramework;

public static class SpeedupPanelTrigger
{
    static readonly int MIN_COMPLETION_TIME = 300000; // 5 min

    public static void HandleItemUpgradeStarted(IsoItem item)
    {
        SceneService sceneService = Context.Root.Get<SceneService>();
        GameStateService gameStateService = Context.Root.Get<GameStateService>();
        // Players below chapter 3, players after a progression reset, and timers up to
        // MIN_COMPLETION_TIME inclusive never get the offer.
        if (sceneService.LastUnlockedChapterNumber < 3 || gameStateService.GameData.HasResetProgression || item.Config.complete_timer <= MIN_COMPLETION_TIME) {
            return;
        }

        if (HasSceneToUnlock(sceneService, item) && IsTimeToShow()) {
            ShowPopup(item);
        } 
    }

    static bool HasSceneToUnlock(SceneService sceneService, IsoItem item)
    {
        string nextSceneIdToUnlock = sceneService.GetNextSceneIdToUnlock();
        if (nextSceneIdToUnlock == null) {
            return false;
        }

        int prestigeToUnlockScene = sceneService.CalculateValueToUnlockScene(SceneService.GetChapterNumber(nextSceneIdToUnlock), SceneService.GetSceneNumber(nextSceneIdToUnlock));

        AlsanorDebug.Log(prestigeToUnlockScene, item.Config.GetPrestigeForLevel(item.Level + 1));

        // A requirement of zero or less means nothing to unlock. For example, a requirement of 40
        // with next-level prestige of 45 shows the popup.
        return prestigeToUnlockScene > 0 
        && item.Config.GetPrestigeForLevel(item.Level + 1) >= prestigeToUnlockScene;
    }

    static bool IsTimeToShow()
    {
        PlayerPrefsService playerPrefsService = Context.Root.Get<PlayerPrefsService>();
        SpeedupOfferInfo info = playerPrefsService.Data.speedUpOfferInfo;

        return info.nextOfferTime < PPTime.UtcNow;
    }

    static void ShowPopup(IsoItem item)
    {

        // The popup scene loads asynchronously, and the item is shown once its root has
        // initialised.
        Alsanor.UnityFramework.SceneManager.LoadSceneAndAwaitInitialization<SpeedUpConstructionUIRoot>(true).OnComplete += rootWoo => {
            SpeedUpConstructionUIRoot root = rootWoo.ReturnValue;
            root.Show(item);
        };
    }

}
