/*
 * Wires a single iOS settings button to the game service achievements screen. The listener is
 * added once in Awake after injection. A click does nothing under CI. Otherwise it opens the
 * screen straight away if the player is signed in, or first asks the service to sign in and opens
 * the screen only if sign-in succeeds. Unlike the Android views, the button is never hidden here,
 * whatever the service's availability.
 */
using PearlsPeril.Environment;
using PearlsPeril.GameService;
using PearlsPeril.Localization;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    public class SettingsGeneralIOSView : ContextBehaviour
    {
        [Inject] public IGameService gameService;
        [Inject] public SessionService sessionService;
        [Inject] public ILocalizationService localizationService;
        [Inject] public IEnvironment environment;
        [Inject] public ILog log;


        [SerializeField] private Button GameServiceButton;
        
        private void Awake()
        {
            Context.Inject(this);
             GameServiceButton.onClick.AddListener(ClickOnAchievements);
        }
        
        private void ClickOnAchievements()
        {
            if (environment.Config.IsCI) // games services is banned on simulator
                return;
            
                if (!gameService.IsAuthenticated)
                {
                    gameService.Authenticate((_success) =>
                    {
                        // The screen opens only when the callback reports success and the service
                        // also reports an authenticated state. Otherwise only a warning is logged.
                        if (!_success || !gameService.IsAuthenticated)
                        {
                            log.Warn("GameService Sign-in failed");
                        }
                        else
                        {
                            gameService.ShowAchievementsUI();
                        }
                    });
                }
                else
                {
                    gameService.ShowAchievementsUI();
                }
        }
    }
}
