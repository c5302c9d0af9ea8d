using System.Collections;
using static PearlsPeril.Shared.PPAdapters;
using UnityEngine;

namespace PearlsPeril.AdventureClubs.TLQ.Flows
{
    /// <summary>
    /// Passes the theme and the container for the reward icon to the popup, and finishes once the
    /// popup is destroyed.
    /// </summary>
    public class AdventureClubsTLQShowWeeklyRewardPopupFlow
    {
        private string currentTheme;
        private RectTransform isoRewardIconContainer;
        public AdventureClubsTLQShowWeeklyRewardPopupFlow(string currentTheme, RectTransform isoRewardIconContainer)
        {
            this.currentTheme = currentTheme;
            this.isoRewardIconContainer = isoRewardIconContainer;
        }

        public IEnumerator Execute()
        {
            var weeklyRewardPopupRoutine = SceneManager.LoadSceneAndAwaitInitialization<AdventureClubsWeeklyRewardPopupRoot>(true, true);
            yield return weeklyRewardPopupRoutine;
            weeklyRewardPopupRoutine.ReturnValue.Show(currentTheme, isoRewardIconContainer);
            yield return weeklyRewardPopupRoutine.ReturnValue.onDestroyedSignal.Await();
        }
    }
}
