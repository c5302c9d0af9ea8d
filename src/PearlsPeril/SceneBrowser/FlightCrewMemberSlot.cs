/*
 * Shows one flight crew seat as empty, as the npc image or as a friend's picture, and can open a
 * friend-selector popup when tapped while empty. ChapterPreview clears every slot, then calls
 * SetCrewMember for each filled one. hasCrewMember records this so that taps on a filled seat do
 * nothing.
 */
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;

namespace PearlsPeril.SceneBrowser
{
    public class FlightCrewMemberSlot : ContextBehaviour
    {
        [SerializeField] private Image npcImage;
        [SerializeField] private FacebookUserPicture friendImage;
        [SerializeField] private Button inviteFriendButton;

        [Inject] public FacebookService facebookService;
        [Inject] public ISceneManager sceneManager;

        private bool hasCrewMember;

        private void Awake() {
            Context.Inject(this);

            if (inviteFriendButton != null) {
                // The invite button is optional. A slot without one never opens the popup.
                inviteFriendButton.onClick.AddListener(HandleInvite);
            }
        }

        public void ClearCrewMemberSlot() {
            npcImage.gameObject.SetActive(false);
            friendImage.gameObject.SetActive(false);
            hasCrewMember = false;
        }

        public void SetCrewMember(string userId) {
            hasCrewMember = true;
            // The id "0" shows npcImage. Any other id goes to the friend picture.
            if (userId == "0") {
                npcImage.gameObject.SetActive(true);
                friendImage.gameObject.SetActive(false);
            }
            else if (facebookService.HasUserData)  {
                friendImage.gameObject.SetActive(true);
                friendImage.GetOrLoadFriendImage(userId);
            }
        }

        private void HandleInvite() {
            //prevent inviting people if a crewmember got already assigned
            if (hasCrewMember) {
                return;
            }

            // Loads the selector popup scene, and once it has initialised, sets it up for a
            // chapter_unlock request.
            sceneManager.LoadSceneAndAwaitInitialization<MultiFriendSelector.NotificationsInboxPopupRoot>(true, true)
                .OnComplete += (mfsWoo) => {
                    mfsWoo.ReturnValue.Init(FacebookRequestService.RequestType.chapter_unlock, false, null, null);
                };
        }
    }
}
