/*
 * Lets the player send energy to one receiver and shows whether that is possible right now.
 * Setting ReceiverId, and every finished send, asks the friends service whether a next send_energy
 * request is available. The answer switches the button between the normal, clickable sprite and
 * the checked, disabled one.
 */
using System.Collections;
using PearlsPeril.Tracking;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Shared {
    [RequireComponent(typeof(Button))]
    public class SendEnergyButton : ContextBehaviour
    {
        public Image image;
        public Sprite normalImage;
        public Sprite checkedImage;

        public TrackingSource RequestTrackingSource { get; set; }

        public string ReceiverId {
            set {
                _receiverId = value;
                // This setter uses _button, so ReceiverId must be set after Awake has run.
                SetEnergyButtonChecked(!FriendsService.NextRequestAvailable(_receiverId, FacebookRequestService.RequestType.send_energy));
            }
        }

        private string _receiverId;
        private Button _button;

        private void Awake() {
            _button = GetComponent<Button>();
            _button.onClick.AddListener(HandleSendEnergy);
        }

        private FriendsService FriendsService {
            get { return Context.Get<FriendsService>(); }
        }
        
        private void HandleSendEnergy() {
            // Disabled at once so that repeated clicks can't start a second send before the first
            // finishes.
            _button.interactable = false;
            StartCoroutine(SendEnergyRoutine());
        }

        private IEnumerator SendEnergyRoutine() {
            var receivers = new[] { _receiverId };
            var requestService = Context.Get<FacebookService>().facebookRequestService;
            var co = requestService.SendEnergyRequests(receivers, RequestTrackingSource);
            yield return co;

            // The new state comes from the friends service, not from the outcome of the send.
            SetEnergyButtonChecked(!FriendsService.NextRequestAvailable(_receiverId,
                FacebookRequestService.RequestType.send_energy));
        }

        private void SetEnergyButtonChecked(bool boolChecked) {
            _button.interactable = !boolChecked;
            image.SetSprite(!boolChecked ? normalImage : checkedImage);
        }
    }
}
