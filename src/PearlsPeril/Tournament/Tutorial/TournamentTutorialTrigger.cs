/*
 * Runs the tournament onboarding on the island while the tournament feature is available and its
 * tutorial is not yet completed. Trigger moves the main camera, then a single coroutine grants
 * resources and walks six stages in order: unlock popup, intro overlay pointing at the tournament
 * ship button, the tournament screen, and three tutorial steps on that screen. OpenTournamentPopup
 * stores the screen's tutorial panel in tournamentTutorial, which the step methods need, so it
 * must run before them. Each stage leaves a breadcrumb with the time since startup for error
 * reports.
 */
using System.Collections;
using PearlsPeril.Backend;
using PearlsPeril.Tutorial;
using PearlsPeril.Island;
using PearlsPeril.Tournament.Iso;
using PearlsPeril.Tournament.Service;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.TriggerManager;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Services.ErrorAnalytics;
using PearlsPeril.Shared;
using PearlsPeril.GameState;
using PearlsPeril.Localization;

namespace PearlsPeril.Tournament.Tutorial
{
    public class TournamentTutorialTrigger : ATrigger
    {
        [SerializeField] private Sprite characterSprite;
        
        [Inject] public TournamentService tournamentService;
        [Inject] public IPPTime ppTime;
        [Inject] public IResourceManager resourceManager;
        [Inject] public ILocalizationService localizationService;
        
        /// <summary>
        /// Set by OpenTournamentPopup and null until then.
        /// </summary>
        private TournamentTutorial tournamentTutorial;
        
        public override bool IsFinal {
            get { return true; }
        }
        /// <summary>
        /// Stays true until the play-button click in tutorial step 3 marks the tutorial completed,
        /// so an interrupted run leaves the trigger pending.
        /// </summary>
        public override bool IsPending {
            get { return tournamentService.IsFeatureAvailable && !tournamentService.IsTournamentTutorialCompleted; }
        }
        
        public override void Trigger()
        {     
            FocusCameraOnTournamentShip();
            StartTutorial();
        }
        
        private void FocusCameraOnTournamentShip()
        {
            // Requires a camera tagged as main. The fixed values replace x and y while z stays,
            // and orthographicSize is set directly.
            GameObject cameraGO = Camera.main.gameObject;
            cameraGO.transform.position = new Vector3(1950.0f, 800.0f, cameraGO.transform.position.z);
            cameraGO.GetComponent<Camera>().orthographicSize = 445;
        }
        
        private void StartTutorial()
        {
            StartCoroutine(ShowTournamentTutorialRoutine());
        }
      
        /*
         * Steps in this tutorial:
         * 1. Open a popup saying tournament has been unlocked.
         * 2. Next sequence of popups showing introduction to the tournament and how it works
         *      a. The user is then navigate to tournament island item with a click and an arrow.
         * 3. When clicked on tournament island item and navigated to a popup with the tournament details and a play button, the player is guided to understand the content and the rewards.
         */
        private IEnumerator ShowTournamentTutorialRoutine()
        {
            // The grant happens at the start of every run of this routine, before the first popup.
            resourceManager.AddResources(new Resource[] { Resource.Material(25, 5) });
            
            this.AddBreadcrumb("ShowTournamentUnlockPopup");
            yield return ShowTournamentUnlockPopup();
        
            this.AddBreadcrumb("ShowTournamentTutorialIntroduction");
            yield return ShowTournamentTutorialIntroduction();
            
            this.AddBreadcrumb("OpenTournamentPopup");
            yield return OpenTournamentPopup();
        
            this.AddBreadcrumb("ShowTournamentTutorialStep01");
            yield return ShowTournamentTutorialStep01();
            
            this.AddBreadcrumb("ShowTournamentTutorialStep02");
            yield return ShowTournamentTutorialStep02();
            
            this.AddBreadcrumb("ShowTournamentTutorialStep03");
            yield return ShowTournamentTutorialStep03();
        }

        private void AddBreadcrumb(string action)
        {
            // Example message: "[TournamentTutorialTrigger] do OpenTournamentPopup after 12.5
            // seconds", with the time taken from ppTime.RealtimeSinceStartup.
            var message = string.Format("[TournamentTutorialTrigger] do {0} after {1} seconds", action, ppTime.RealtimeSinceStartup);
            ErrorAnalytics.AddBreadcrumb(message);
        }

        private IEnumerator ShowTournamentUnlockPopup()
        {
            // Loading awaits initialization so that ReturnValue holds the popup's root;
            // onDisabledSignal comes from the base class, since TournamentUnlockUIRoot adds no
            // members.
            var tournamentUnlockUi = sceneManager.LoadSceneAndAwaitInitialization<TournamentUnlockUIRoot>(true, true);
            yield return tournamentUnlockUi;
        
            // Wait for Close
            yield return AwaitSignal.WaitFor(tournamentUnlockUi.ReturnValue.onDisabledSignal);
        }
        
        private IEnumerator ShowTournamentTutorialIntroduction()
        {   
            var loaderRoutine = sceneManager.LoadScene<SimpleTutorialOverlayRoot>(true, null, true);
            yield return loaderRoutine;
            
            var overlay = loaderRoutine.ReturnValue;
            // The overlay is blocking, so only the feature button linked to the ship button lets
            // the player continue.
            overlay.IsBlocking = true;
            overlay.SetCharacterSprite(characterSprite);
            overlay.ShowMessage(localizationService.GetText("tournament.introduction.arrival_ios")); 
            
            // Searches the island scene including inactive objects, so the ship button is found
            // even while hidden; ActivateButton(true) then turns it on.
            var isoButton = sceneManager.Get<IslandIsoRoot>().GetComponentInChildren<TournamentIsoButton>(true);
            var shipOffer = isoButton.gameObject;
            
            isoButton.ActivateButton(true);
            overlay.ActivateFeatureOverlayButton(shipOffer, overlay.FeatureButton);
            // The arrow is placed at the ship button's position and points from top to bottom.
            overlay.ShowArrow(shipOffer.transform.position, ArrowManager.ArrowOrientation.TopToBottom, null);
            
            yield return new ButtonClickAwaitSignal(overlay.FeatureButton.GetComponent<Button>()).Await();
            
            // The overlay is unloaded only after the feature button has been clicked.
            sceneManager.Unload<SimpleTutorialOverlayRoot>();
        }

        private IEnumerator OpenTournamentPopup()
        {
            // Waits until the tournament screen has initialized, then fetches its root to reach
            // the tutorial panel.
            yield return sceneManager.LoadSceneAndAwaitInitialization<TournamentUIRoot>(true, true);
            tournamentTutorial = sceneManager.Get<TournamentUIRoot>().TournamentTutorial;
            // If the panel starts inactive, activating it runs its Awake, which creates the
            // ClickSignal the steps await.
            tournamentTutorial.gameObject.SetActive(true);
        }

        /// <summary>
        /// Each step method shows its step, which resets ClickSignal, and then waits for one click
        /// on the dark layer before the next stage begins.
        /// </summary>
        private IEnumerator ShowTournamentTutorialStep01()
        {
            tournamentTutorial.ShowTutorialStep1();
            yield return tournamentTutorial.ClickSignal.Await();
        }
        
        private IEnumerator ShowTournamentTutorialStep02()
        {
            tournamentTutorial.ShowTutorialStep2();
            yield return tournamentTutorial.ClickSignal.Await();
        }
        
        private IEnumerator ShowTournamentTutorialStep03()
        {
            tournamentTutorial.ShowTutorialStep3();
            yield return tournamentTutorial.ClickSignal.Await();
        }
    }
}
