/*
 * Button that logs the player into Facebook with a stored tracking key and then restarts the game.
 * A click disables the button and logs out any open Facebook session. It then sets the session
 * service's restart override flag, waits for the login and calls BootstrapRoot.Restart.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    [RequireComponent(typeof(Button))]
    public class FacebookLoginButton : ContextBehaviour
    {
        private Button loginButton;

        [HideInInspector]
        [SerializeField]
        protected string trackingKey;
    
        [Inject]
        public FacebookService fbService;

        [Inject]
        public IAuthenticationService authenticationService;

        [Inject]
        public ISessionService sessionService;

        public void SetTrackingKey(string stringValue)
        {
            trackingKey = stringValue;
        }

        public List<string> GetAvailableTrackingKeys()
        {
            // Lists the names of FacebookService.TRACKING_KEYS as the choices for trackingKey.
            return System.Enum.GetNames(typeof(FacebookService.TRACKING_KEYS)).ToList();
        }

        void Awake()
        {
            loginButton = GetComponent<Button>();
        }

        void OnEnable()
        {
            loginButton.onClick.AddListener(LoginClicked);
        }

        void OnDisable()
        {
            loginButton.onClick.RemoveListener(LoginClicked);
        }

        void LoginClicked()
        {
            // Nothing here makes the button interactable again; the routine ends in a restart.
            loginButton.interactable = false;
            StartCoroutine(ReloginRoutine());
        }

        IEnumerator ReloginRoutine()
        {
            // Dependencies are injected here, at the start of the routine and before the services
            // are first used.
            Context.Inject(this);

            if (fbService.HasOpenSession)
            {
                yield return authenticationService.Logout(false);
            }
            sessionService.OverrideNecessaryRestart = true;

            yield return fbService.Login(false, trackingKey);
            
            BootstrapRoot.Restart();
        }
    }
}
