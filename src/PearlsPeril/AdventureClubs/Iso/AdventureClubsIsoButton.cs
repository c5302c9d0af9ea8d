/*
 * Shows the island's club button and opens the clubs feature when it is tapped. Start shows or
 * hides the button from the feature state and the saved club id and wires the click handler. A tap
 * first deselects any selected island item, then either runs the one-time unlock tutorial or loads
 * the clubs screen behind a loader scene; when the feature is locked or unavailable, the tap only
 * deselects.
 */
using PearlsPeril.GameStateServices;
using PearlsPeril.Island;
using PearlsPeril.Island.IsoItems;
using PearlsPeril.Shared;
using PearlsPeril.Shared.Iso;
using System.Collections;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;

namespace PearlsPeril.AdventureClubs.Iso {
    public class AdventureClubsIsoButton : ContextBehaviour {
        [Inject]
        public AdventureClubsService adventureClubsService;

        [Inject]
        public IGameStateService gameDataService;

        [Inject]
        public IWooroutineRunner wooroutineRunner;

        [Inject]
        public ISceneManager sceneManager;

        [Inject]
        public IContext context;

        [SerializeField]
        private FeatureIsoButton featureIsoButton = null;

        public bool IsVisible {
            get {
                // Still shown when the feature is unavailable as long as the saved game data holds
                // a club; a club id of 0 means no club.
                return adventureClubsService.IsFeatureAvailable || (!adventureClubsService.IsFeatureAvailable && this.HasClub);
            }
        }
        
        private bool HasClub => this.gameDataService.GameData.adventure_clubs.ClubId != 0;

        public void ActivateButton(bool isVisible = true) {
            this.featureIsoButton.gameObject.SetActive(isVisible);
            // Removing before adding keeps a single listener when ActivateButton is called more
            // than once.
            this.featureIsoButton.onButtonClick.RemoveListener(this.HandleButtonClick);
            this.featureIsoButton.onButtonClick.AddListener(this.HandleButtonClick);
        }

        private void Awake() {
            // Injects this component's dependencies before Start reads them.
            Context.Inject(this);
        }

        private void Start() {
            ActivateButton(IsVisible);
        }

        private void HandleButtonClick() {
            context.Get<DeselectCurrentSelectedIsoItem>().Execute();
            // A button kept visible only because the player has a club does nothing here while the
            // feature is unavailable.
            if (adventureClubsService.IsFeatureUnlocked && adventureClubsService.IsFeatureAvailable) {
                wooroutineRunner.StartCoroutine(adventureClubsService.HasSeenUnlockTutorial ? LoadAdventureClubsUI() : ShowAdventureClubsTutorial());
            }
        }

        private IEnumerator ShowAdventureClubsTutorial() {
            Tutorial.AdventureClubsUnlockTutorialFlow flow = context.Create<Tutorial.AdventureClubsUnlockTutorialFlow>();
            yield return flow.Execute();
        }

        private IEnumerator LoadAdventureClubsUI() {
            // The loader scene is loaded first and awaited, then the clubs screen.
            yield return sceneManager.LoadScene<LoaderSceneUIRoot>(false);
            yield return sceneManager.LoadScene<AdventureClubsUIRoot>(true);
        }
    }
}
