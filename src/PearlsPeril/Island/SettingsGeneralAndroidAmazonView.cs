/*
 * Shows an achievements button on Amazon Android builds, but only when the game service is
 * available. Awake injects dependencies and builds the button state. A click is ignored under CI.
 * Otherwise it waits one frame, signs in first if needed, and then opens the achievements screen.
 * After a successful sign-in it rebuilds the button state before opening the screen, so the button
 * always matches the current service state.
 */
using System.Collections;
using PearlsPeril.GameService;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    /// <summary>
    /// The button listener is added only while the game service is available, so an unavailable
    /// service leaves the button hidden and without a handler.
    /// </summary>
    public class SettingsGeneralAndroidAmazonView : ContextBehaviour
    {
        [Inject] public IGameService gameService;
        [Inject] public Environment.IEnvironment environment;
        [Inject] public ILog log;

        [SerializeField] private Button achievementsButton;
        
        private void Awake()
        {
            // Injection must come before SetupGameServiceUi, which reads gameService right away.
            Context.Inject(this);
            SetupGameServiceUi();
        }
        
        private void SetupGameServiceUi()
        {
            // The handler is removed before it may be added again. Otherwise each rebuild after a
            // sign-in would stack another ClickOnAchievements listener, and one click would open
            // the screen several times.
            ResetButtonListeners();

            achievementsButton.gameObject.SetActive(gameService.IsAvailable);
            if (gameService.IsAvailable)
                achievementsButton.onClick.AddListener(ClickOnAchievements);
        }
        
        private void ResetButtonListeners()
        {
            achievementsButton.onClick.RemoveListener(ClickOnAchievements);
        }
        
        private void ClickOnAchievements()
        {
            if (environment.Config.IsCI) // games services is banned on simulator
                return;

            StartCoroutine(ClickOnAchievementsRoutine());
        }

        /// <summary>
        /// The sign-in result counts as a success only if the callback reports success and the
        /// service also says it is authenticated. A failure only logs a warning and leaves the UI
        /// as it was.
        /// </summary>
        private IEnumerator ClickOnAchievementsRoutine()
        {
            yield return null; // skip a frame for events clean up

            if (!gameService.IsAuthenticated)
            {
                gameService.Authenticate(success =>
                {
                    if (!success || !gameService.IsAuthenticated)
                    {
                        log.Warn("GameService Sign-in failed");
                    }
                    else
                    {
                        SetupGameServiceUi();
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
    }
}
