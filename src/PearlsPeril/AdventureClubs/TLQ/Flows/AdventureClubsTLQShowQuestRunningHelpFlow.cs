/*
 * Creates an overlay from the prefab under the UI root's tutorial panel and plays the club points
 * and final reward tutorial steps on it. It then marks the tutorial completed through the service
 * and destroys the overlay. The mark is written only after both steps finish, so a coroutine
 * stopped midway leaves the tutorial unmarked and the overlay in place.
 */
using System.Collections;
using PearlsPeril.AdventureClubs.Tutorial;
using static PearlsPeril.Shared.PPAdapters;
using UnityEngine;

namespace PearlsPeril.AdventureClubs.TLQ.Flows
{
    public class AdventureClubsTLQShowQuestRunningHelpFlow
    {
        private AdventureClubsTutorialOverlay tutorialOverlay;
        private AdventureClubsTutorialOverlay tutorialOverlayPrefab;
        private IAdventureClubsTLQService tlqService;

        public AdventureClubsTLQShowQuestRunningHelpFlow(AdventureClubsTutorialOverlay tutorialOverlayPrefab, IAdventureClubsTLQService tlqService)
        {
            this.tutorialOverlayPrefab = tutorialOverlayPrefab;
            this.tlqService = tlqService;
        }

        public IEnumerator Execute()
        {
            var tutorialOverlayPanelTransform = SceneManager.Get<AdventureClubsUIRoot>().TutorialOverlayPanel;
            tutorialOverlay = Object.Instantiate(tutorialOverlayPrefab, tutorialOverlayPanelTransform, false);

            yield return tutorialOverlay.ShowClubPointsTutorial();
            yield return tutorialOverlay.ShowFinalRewardTutorial();
            
            tlqService.MarkAdventureClubsTLQTutorialCompleted();

            CleanUp();
        }

        private void CleanUp()
        {
            if (tutorialOverlay != null)
            {
                // Detaching first takes the overlay out of the panel at once, since Object.Destroy
                // removes the object only later in the frame.
                tutorialOverlay.transform.SetParent(null, false);
                Object.Destroy(tutorialOverlay.gameObject);
            }
        }
    }
}
