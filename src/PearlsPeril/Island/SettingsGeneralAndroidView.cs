using System.Collections;
using PearlsPeril.GameState;
using PearlsPeril.GameService;
using PearlsPeril.Localization;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using PearlsPeril.Login;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    public class SettingsGeneralAndroidView : ContextBehaviour
    {
        [Inject] public IGameService gameService;
        [Inject] public ILocalizationService localizationService;
        [Inject] public Environment.IEnvironment environment;
        [Inject] public ILog log;                                     

        [SerializeField] private Button achievementsButton;
        [SerializeField] private TextMeshProUGUI labelAchievementButton;
        [SerializeField] private Button gpgsLogoutButton;
        /// <summary>
        /// Holds the exact delegate last added to gpgsLogoutButton. RemoveListener needs that same
        /// instance, which matters most for the lambda that wraps Login, since a new lambda would
        /// not match. It is null until the first setup and after each reset.
        /// </summary>
        private UnityAction gpgsButtonAction;
        
        private void Awake()
        {
            Context.Inject(this);
            SetupGameServiceUI();
        }
        
        /// <summary>
        /// Called again after each change in sign-in state. For example, after Logout,
        /// IsAuthenticated becomes false: the sign-out button is hidden, its action becomes the
        /// sign-in lambda, and the label switches to the sign-in text key.
        /// </summary>
        private void SetupGameServiceUI()
        {
            ResetButtonListeners(); 
            
            achievementsButton.gameObject.SetActive(gameService.IsAvailable);
            if (gameService.IsAvailable)
                achievementsButton.onClick.AddListener(ClickOnAchievements);
            
            // Visible only when the service is available and a player is signed in.
            gpgsLogoutButton.gameObject.SetActive(gameService.IsAvailable && gameService.IsAuthenticated);
            if (gameService.IsAvailable)
            {
                string buttonTextKey;
                if (!gameService.IsAuthenticated)
                {
                    buttonTextKey = "menu.settings.gpgs.sign_in";
                    gpgsButtonAction = () => Login();
                }
                else
                {
                    buttonTextKey = "menu.settings.gpgs.achievments";
                    gpgsButtonAction = Logout; 
                }

                gpgsLogoutButton.onClick.AddListener(gpgsButtonAction);    
                    
                // The label is updated only when the service is available. When it is unavailable,
                // the label keeps whatever text it had before.
                labelAchievementButton.text = localizationService.GetText(buttonTextKey);
            }
        }
        
        /// <summary>
        /// Must run before any listener is added, or repeated rebuilds would add duplicate
        /// handlers. The null check skips removal on the first setup, when nothing has been added
        /// yet.
        /// </summary>
        private void ResetButtonListeners()
        {
            achievementsButton.onClick.RemoveListener(ClickOnAchievements);
            
            if (gpgsButtonAction != null)
            {
                gpgsLogoutButton.onClick.RemoveListener(gpgsButtonAction);
                gpgsButtonAction = null;
            }
        }
        
        private void ClickOnAchievements()
        {
            if (environment.Config.IsCI) // games services is banned on simulator
                return;

            StartCoroutine(ClickOnAchievementsRoutine());
        }
        
        private IEnumerator ClickOnAchievementsRoutine()
        {
            yield return null; // skip a frame for events clean up
                    
            if (!gameService.IsAuthenticated)
            {
                gameService.Authenticate((_success) =>
                {
                    // Both the callback flag and the service state must agree before the screen
                    // opens.
                    if (!_success || !gameService.IsAuthenticated)
                    {
                        log.Warn("GameService Sign-in failed");
                    }
                    else
                    {
                        // Rebuilding first refreshes the sign-out button and label for the new
                        // signed-in state before the achievements screen appears.
                        SetupGameServiceUI();
                        OpenAchievements();
                    }
                });
            }
            else
            {
                OpenAchievements();
            }
        }

        private void OpenAchievements()
        {
            gameService.ShowAchievementsUI();
        }
        
        private void Login()
        {
            // The UI is rebuilt only on success. A failed sign-in changes nothing and logs
            // nothing.
            gameService.Authenticate((success) =>
            {
                if (success)
                {
                    log.Info("Games service logged in successfully");
                    SetupGameServiceUI();
                }
            });
        }
        /// <summary>
        /// SignOut runs before the rebuild, so SetupGameServiceUI sees IsAuthenticated as false.
        /// </summary>
        private void Logout()
        {
            gameService.SignOut();
            SetupGameServiceUI();
        }
    }
}
