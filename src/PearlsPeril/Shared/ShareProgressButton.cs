/*
 * Shows a share-progress toggle only to players who have Facebook user data, more than one session
 * and no declined publish permission, and mirrors the toggle into SessionService.shareProgress.
 */
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Shared
{
    [RequireComponent(typeof(Toggle))]
    public class ShareProgressButton : ContextBehaviour
    {
        private bool _shareEnabled;

        public bool ShareProgress {
            // False until Init has passed its checks, whatever the session flag says.
            get { return _shareEnabled && sessionService.shareProgress; }
        }

        Toggle toggle;
        SessionService sessionService;

        /// <summary>
        /// Must run before Init, which uses the toggle and the session service.
        /// </summary>
        void Awake() {
            sessionService = Context.Get<SessionService>();
            toggle = GetComponent<Toggle>();
        }

        public void Init() {
            bool hasUserData = Context.Get<FacebookService>().HasUserData;
            bool hasPlayedMoreThanOnce = Context.Get<IGameStateService>().GameData.session_count > 1;
            bool hasDeclinedPublish = Context.Get<IPlayerPrefsService>().Data.playerData.hasDeclinedFacebookPublishPermissions;
            if (!hasUserData || !hasPlayedMoreThanOnce || hasDeclinedPublish) {
                gameObject.SetActive(false);
                return;
            }

            // Set before the listener is added, so this initial value is not written back.
            toggle.isOn = sessionService.shareProgress;
            _shareEnabled = true;
            toggle.onValueChanged.AddListener(HandleValueChanged);
        }

        void HandleValueChanged(bool state) {
            sessionService.shareProgress = state;
        }

        public void SetInteractable(bool interactable) {
            toggle.interactable = interactable;
        }
    }
}
