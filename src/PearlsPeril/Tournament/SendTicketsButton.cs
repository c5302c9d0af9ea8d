/*
 * A button that sends a ticket request to one Facebook friend. Setting ReceiverId asks the friends
 * service whether another send-ticket request to that friend is available. If none is available,
 * the button shows the checked sprite and is disabled. A click disables the button at once, sends
 * the request in a coroutine, and then checks availability again.
 */
using Alsanor.Coroutines;
using Alsanor.UnityFramework;
using DG.Tweening;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Tournament
{
    [RequireComponent(typeof(Button))]
    public class SendTicketsButton : ContextBehaviour
    {
        public Image image;
        public Sprite normalImage;
        public Sprite checkedImage;

        [Inject] public FacebookService facebookService;
        [Inject] public FriendsService friendsService;
        /// <summary>
        /// Passed unchanged to the ticket request so it can be tracked by source.
        /// </summary>
        public TrackingSource RequestTrackingSource { get; set; }

        private string receiverId;

        /// <summary>
        /// Setting this calls friendsService, so it must only be set after Awake has run the
        /// injection.
        /// </summary>
        public string ReceiverId
        {
            set
            {
                receiverId = value;
                SetTicketsButtonChecked(!friendsService.NextRequestAvailable(receiverId, FacebookRequestService.RequestType.send_ticket));
            }
        }

        private Button button;

        void Awake()
        {
            Context.Inject(this);
            button = GetComponent<Button>();
            button.onClick.AddListener(HandleSendTickets);
        }

        void HandleSendTickets()
        {
            // Disabled before the request starts, so repeated clicks cannot send again while it is
            // in progress.
            button.interactable = false;
            StartCoroutine(SendTicketsRoutine());
        }

        IEnumerator SendTicketsRoutine()
        {
            string[] receivers = new[] {receiverId};
            Wooroutine<bool> co = facebookService.facebookRequestService.SendTicketsRequests(receivers, RequestTrackingSource);
            yield return co;
            // The button state comes from the friends service's availability check, not from the
            // request's own result.
            SetTicketsButtonChecked(!friendsService.NextRequestAvailable(receiverId, FacebookRequestService.RequestType.send_ticket));
        }

        void SetTicketsButtonChecked(bool boolChecked)
        {
            // A checked button is not interactable; an unchecked one is.
            button.interactable = !boolChecked;
            image.SetSprite(boolChecked ? checkedImage : normalImage);
        }
    }
}
