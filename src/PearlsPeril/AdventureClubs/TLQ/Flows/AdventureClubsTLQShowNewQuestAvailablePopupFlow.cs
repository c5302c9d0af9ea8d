/*
 * Loads the new-quest-available popup scene, waits until it is initialized, shows it with the
 * theme given to the constructor and waits until the popup is destroyed.
 */
using System.Collections;
using static PearlsPeril.Shared.PPAdapters;

namespace PearlsPeril.AdventureClubs.TLQ.Flows
{
    public class AdventureClubsTLQShowNewQuestAvailablePopupFlow
    {
        private string theme;

        public AdventureClubsTLQShowNewQuestAvailablePopupFlow(string theme)
        {
            this.theme = theme;
        }

        public IEnumerator Execute()
        {
            yield return ShowNewQuestStartsPopup();
        }

        private IEnumerator ShowNewQuestStartsPopup()
        {
            var popupWooroutine = SceneManager.LoadSceneAndAwaitInitialization<AdventureClubsNewQuestAvailablePopupRoot>(true);
            yield return popupWooroutine;
            var popup = popupWooroutine.ReturnValue;
            popup.ShowTheme(theme);
            // Waiting on destruction rather than on a click keeps Execute running until the popup
            // is gone.
            yield return popup.onDestroyedSignal.Await();
        }
    }
}
