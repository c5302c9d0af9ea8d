/*
 * Root of the club friend-selector popup, which runs in one of two modes: inviting friends to a
 * club or sending energy to club members. Each Init overload sets the header, headline and
 * send-button text, enables the matching grid and wires the send button to it. The back button
 * closes the view. All listeners go into one DisposableList, which is released in OnDestroy.
 */
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.AdventureClubs.Components;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using Shared.Scripts.DataStructures;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs {
    public class AdventureClubsMFSUIRoot : ABaseSceneRoot {
        [Inject]
        public ILocalizationService localizationService;

        [SerializeField]
        private TMP_Text headlineLabel;

        [SerializeField]
        private AdventureClubsMFSSendGrid sendGrid;
        
        [SerializeField]
        private AdventureClubsMFSInviteSendGrid inviteSendGrid;

        [SerializeField]
        private Button sendButton;

        [SerializeField]
        private TMP_Text sendButtonLabel;

        [SerializeField]
        private Image headerIcon;

        [SerializeField]
        private Sprite energyIcon;
        
        [SerializeField]
        private GameObject crestPrefab;

        private readonly DisposableList subscribers = new DisposableList();

        protected override void OnDestroy ()
        {
            subscribers.Dispose();
            base.OnDestroy();
        }

        protected override void OnEnable ()
        {
            // A back-button listener is added on every enable and only released on destroy.
            subscribers.Add(onBackButtonSignal.AddDisposableListener(ClosePopup));
            base.OnEnable();
        }

        public void Init (AdventureClubModel club)
        {
            // Reduces the club to its crest id and its members' Facebook users, then reuses the
            // invite overload.
            var members = club.Members.Select(member => member.FBUser).ToList();
            
            Init(club.CrestId, members);
        }
        
        public void Init (string crestId, List<FBUser> members)
        {
            SetCrest(crestId);
            SetHeadline("popup.families.invite.MFS");
            SetSendButton("popup.families.start.quest.invite");

            // Each Init call adds another listener. A second call would make one click run Execute
            // twice.
            subscribers.Add(sendButton.onClick.AddDisposableListener(SendInvite));
            inviteSendGrid.enabled = true;
            inviteSendGrid.Init(members);
        }
        
        public void Init (AdventureClubModel club, FacebookRequestService.RequestType requestType)
        {

            // The alpha is set to 1 so the energy sprite shows whatever alpha the Image had
            // before.
            headerIcon.SetSprite(energyIcon);
            headerIcon.SetAlpha(1f);

            SetHeadline("popup.send_energy.families.title");

            SetSendButton("button.send_energy");

            subscribers.Add(sendButton.onClick.AddDisposableListener(SendEnergy));
            sendGrid.enabled = true;
            // The full member models are passed on, and the grid maps them to Facebook users
            // itself.
            sendGrid.Init(club.Members, requestType);
        }
    
        private void SetCrest (string crestId)
        {
            // The crest instance is parented under the header icon. Passing false keeps its local
            // position, rotation and scale, so it fits the header instead of keeping its world
            // placement.
            GameObject crest = Instantiate(crestPrefab);
            crest.GetComponent<AdventureClubsCrestView>().SetCrest(crestId);
            crest.transform.SetParent(headerIcon.transform, false);
        }
         
        private void SetHeadline (string key)
        {
            headlineLabel.text = localizationService.GetText(key);
        }

        private void SetSendButton (string key)
        {
            sendButtonLabel.text = localizationService.GetText(key);
        }

        private void SendInvite ()
        {
            inviteSendGrid.Execute();
        }

        private void SendEnergy ()
        {
            sendGrid.Execute();
        }

        private void ClosePopup ()
        {
            CloseView();
        }
    }
}
