/*
 * Shows the tournament entry button only when the feature is available and its tutorial is done. A
 * click opens the rewards screen if rewards are waiting, or the main tournament screen if not.
 */
using PearlsPeril.Shared;
using PearlsPeril.Shared.Iso;
using PearlsPeril.Tournament.Service;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;

namespace PearlsPeril.Tournament.Iso
{
    public class TournamentIsoButton : ContextBehaviour
    {
        [SerializeField] private FeatureIsoButton featureIsoButton;
        
        [Inject] public TournamentService tournamentService;
        [Inject] public ISceneManager sceneManager;

        public void ActivateButton(bool isVisible = true)
        {
            // A hidden button gets no click listener. Each call with true adds HandleButtonClick
            // to the click signal again.
            gameObject.SetActive(isVisible);
            
            if (isVisible)
            {
                featureIsoButton.onButtonClick.AddListener(HandleButtonClick);
            }
        }

        void Awake()
        {
            // Injection must come before the service is read on the next line.
            Context.Inject(this);
            var isWeeklyTournamentsReady = tournamentService.IsFeatureAvailable &&
                                           tournamentService.IsTournamentTutorialCompleted;
            ActivateButton(isWeeklyTournamentsReady);
        }

        private void HandleButtonClick()
        {
            if (tournamentService.UserHasRewardsToClaim)
            {
                sceneManager.LoadScene<TournamentRewardsUIRoot>(true, null, true);
            }
            else
            {
                sceneManager.LoadScene<TournamentUIRoot>(false, null, true);
            }
        }
    }
}
