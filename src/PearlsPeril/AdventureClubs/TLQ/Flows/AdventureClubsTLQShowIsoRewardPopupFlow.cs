/*
 * Loads the ISO reward popup scene and waits for it to initialize, then shows the popup and keeps
 * the caller's coroutine suspended until the popup's claim signal fires.
 */
using System.Collections;
using static PearlsPeril.Shared.PPAdapters;
using Alsanor.Signals;

namespace PearlsPeril.AdventureClubs.TLQ.Flows
{
    public class AdventureClubsTLQShowIsoRewardPopupFlow
    {
        public IEnumerator Execute()
        {
            var popupWooroutine = SceneManager.LoadSceneAndAwaitInitialization<AdventureClubsISORewardUIRoot>(true);
            yield return popupWooroutine;

            var popup = popupWooroutine.ReturnValue;
            popup.Show();
            yield return popup.onClaimClicked.Await();
        }
    }
}
