/*
 * Picks the active "what's new" popup entry from config, records in player prefs how often and
 * when it was shown, and runs the popup scene. RefreshPopupConfig must have returned true before
 * UpdateConfigShownCount or ShowPopup is called, since both dereference ActiveConfigEntry.
 */
using System.Collections;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    public class WhatsNewService : IWhatsNewService
    {
        [Inject] public IPlayerPrefsService playerPrefsService;
        [Inject] public IConfigService configService;
        [Inject] public IPPTime ppTime;
        [Inject] public Alsanor.UnityFramework.ISceneManager sceneManager;
        [Inject] public WhatsNewPopupConfigValidator validator;

        private WhatsNewPopupConfig WhatsNewConfig => configService.Get<WhatsNewPopupConfig>();

        public WhatsNewPopupConfigEntry ActiveConfigEntry { get; private set; }
        public bool HasConfigEntry => ActiveConfigEntry != null;

        public bool RefreshPopupConfig()
        {
            // A missing config leaves the entry null and returns false instead of throwing.
            ActiveConfigEntry = WhatsNewConfig?.GetEnabledConfig(validator);
            return ActiveConfigEntry != null;
        }

        public void UpdateConfigShownCount()
        {
            var lastShownData = playerPrefsService.Data.whatsNewPopupInfo.lastShownData;
            // The first showing of an entry creates its record; later calls increment the existing
            // count.
            if (!lastShownData.ContainsKey(ActiveConfigEntry.entryKey))
                lastShownData[ActiveConfigEntry.entryKey] = new WhatsNewPopupInfo.LastShownEventData();

            lastShownData[ActiveConfigEntry.entryKey].timesShown++;
            lastShownData[ActiveConfigEntry.entryKey].lastShownAt = ppTime.UtcNow;
            // Written once, after both the count and the timestamp have changed.
            playerPrefsService.WriteData();
        }

        public IEnumerator ShowPopup()
        {
            var loadPopupRoutine = sceneManager.LoadSceneAndAwaitInitialization<WhatsNewPopupRoot>(
                true,
                true);

            // Waits until the popup scene is loaded and initialized before reading its root.
            yield return loadPopupRoutine;

            var popupRoot = loadPopupRoutine.ReturnValue;
            yield return popupRoot.Init(ActiveConfigEntry.entryKey);
            popupRoot.Show();
            // The coroutine finishes only when the popup root signals its destruction. Callers
            // yielding on it therefore resume after the popup is gone.
            yield return popupRoot.onDestroyedSignal.Await();
        }
    }
}
