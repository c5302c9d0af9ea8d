using System.Collections;
using static PearlsPeril.Shared.PPAdapters;

namespace PearlsPeril.AdventureClubs.TLQ.Flows
{
    /// <summary>
    /// Finishes only when the popup destroys itself, after loading with show and unload flags set.
    /// </summary>
    public class AdventureClubsTLQShowWeeklyQuestUnlockedPopupFlow
    {
        public IEnumerator Execute()
        {
            var questUnlockedPopupRoutine = SceneManager.LoadSceneAndAwaitInitialization<AdventureClubsWeeklyQuestUnlockedPopupRoot>(true);
            yield return questUnlockedPopupRoutine;
            yield return questUnlockedPopupRoutine.ReturnValue.onDestroyedSignal.Await();
        }
    }
}
