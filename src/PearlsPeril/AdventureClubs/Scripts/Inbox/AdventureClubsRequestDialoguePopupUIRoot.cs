/*
 * Accepts one club request as soon as it opens and shows the outcome. Initialize stores the
 * request, sender profile and result signal, hides the content areas, and starts the accept
 * routine; a spinner shows while the request service answers. The response fills in either the
 * success or the error layout, with a description plus the club crest or the sender's picture, and
 * reveals the confirmation button. When the popup is disabled it dispatches whether the accept
 * succeeded, which the caller uses to update its own list.
 */
using PearlsPeril.AdventureClubs.Components;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UnityFramework;

namespace PearlsPeril.AdventureClubs.Scripts.Inbox {
    public class AdventureClubsRequestDialoguePopupUIRoot : ABaseSceneRoot {
        [Inject]
        public ILocalizationService localizationService;

        [Inject]
        public AdventureClubsRequestService adventureClubsRequestService;

        [SerializeField]
        private Button confirmationButton = null;

        [SerializeField]
        private TMPro.TMP_Text headerLabel = null;

        [SerializeField]
        private Text descriptionLabel = null;

        [SerializeField]
        private TMPro.TMP_Text clubNameLabel = null;

        [SerializeField]
        private RectTransform subjectContainer = null;

        [SerializeField]
        private RectTransform preloaderContainer = null;

        [SerializeField]
        private GameObject crestPrefab = null;

        [SerializeField]
        private GameObject prefabSpinner = null;

        [SerializeField]
        private AdventureClubsMemberItemPictureView senderPicturePrefab = null;

        [SerializeField]
        private Image statusIconContainer = null;

        [SerializeField]
        private Sprite statusApproved = null;

        [SerializeField]
        private Sprite statusRejected = null;

        private AdventureClubsMemberItemPictureView memberProfilePicture;
        private AdventureClubsCrestView crestView;

        private AdventureClubRequest adventureClubsRequest;
        private FBUser senderSocialInfo;

        /// <summary>
        /// Stays false until a successful response arrives, so closing the popup before the answer
        /// reports a failure.
        /// </summary>
        private bool wasAcceptRequestSuccessfull = false;
        
        /// <summary>
        /// Set only by Initialize, which therefore must run before the popup is disabled.
        /// </summary>
        private PPSignal<bool> resultSignal;

        protected override void OnDisable() {
            // The outcome is sent on disable, so the caller reacts only once the popup closes, not
            // when the response arrives.
            resultSignal.Dispatch(wasAcceptRequestSuccessfull);
            base.OnDisable();
        }

        public void Initialize(AdventureClubRequest adventureClubsRequest, FBUser senderSocialInfo, PPSignal<bool> resultSignal) {
            this.resultSignal = resultSignal;
            this.adventureClubsRequest = adventureClubsRequest;
            this.senderSocialInfo = senderSocialInfo;

            // Everything but the header starts hidden; the accept routine reveals what the result
            // needs.
            this.confirmationButton.gameObject.SetActive(false);
            this.descriptionLabel.gameObject.SetActive(false);
            this.clubNameLabel.gameObject.SetActive(false);
            this.subjectContainer.gameObject.SetActive(false);

            this.ShowStatusIcon(null);

            // The accept begins immediately; the popup has no separate step to confirm it.
            StartCoroutine(AcceptRequestRoutine());
        }

        private IEnumerator AcceptRequestRoutine() {
            GameObject preloader = ShowPreloader();
            headerLabel.text = localizationService.GetText("popup.families.ask_to_join.please_wait");

            Wooroutine<Backend.AdventureClubAcceptRequestsResponseData> acceptRequestRoutine = wooroutineRunner.StartWooroutine<Backend.AdventureClubAcceptRequestsResponseData>(adventureClubsRequestService.AcceptAdventureClubRequest(adventureClubsRequest));
            yield return acceptRequestRoutine;
            // The response maps request ids to success flags. A missing response or a missing id
            // counts as a failure.
            Backend.AdventureClubAcceptRequestsResponseData response = acceptRequestRoutine.ReturnValue;
            bool accepted;
            if (response != null && response.results != null && response.results.TryGetValue(adventureClubsRequest.request_id, out accepted) && accepted) {
                wasAcceptRequestSuccessfull = true;
                ShowSuccessState();
            } else {
                wasAcceptRequestSuccessfull = false;
                ShowErrorState();
            }
            // The confirmation button appears only once a result is known, whether success or
            // failure.
            this.confirmationButton.gameObject.SetActive(true);
            Object.Destroy(preloader);
        }

        private GameObject ShowPreloader() {
            GameObject preloaderInstance = GameObject.Instantiate(this.prefabSpinner);
            // Keeping local coordinates lets the spinner take the container's layout; the anchored
            // position below then centres it.
            preloaderInstance.transform.SetParent(this.preloaderContainer, worldPositionStays: false);
            preloaderInstance.GetComponent<RectTransform>().anchoredPosition = Vector2.zero;
            return preloaderInstance;
        }

        private void ShowSuccessState() {
            this.headerLabel.text = localizationService.GetText("popup.families.ask_to_join.success_auto_open.headline");

            // Request types other than invite and join get only the headline and the status icon
            // on success.
            switch ((int)adventureClubsRequest.RequestType) {
                case AdventureClubRequestType.Enum.INVITE_REQUEST: {
                    // An accepted invite shows the club the player joined with its name and crest;
                    // an accepted join request shows who joined.
                    ShowDescription(localizationService.GetText("popup.families.ask_to_join.success_auto_open2"));
                    ShowClubName(this.adventureClubsRequest.club_name);
                    ShowCrest(this.adventureClubsRequest.crest_id);
                    break;
                }
                case AdventureClubRequestType.Enum.JOIN_REQUEST: {
                    ShowDescription(localizationService.GetText("inbox.family.request.message.family_invite_accept", new LocaParam("first_name", senderSocialInfo.first_name)));
                    ShowUserProfilePicture(this.senderSocialInfo);
                    break;
                }
            }
            
            ShowStatusIcon(statusApproved);
        }

        private void ShowErrorState() {
            this.headerLabel.text = localizationService.GetText("popup.families.ask_to_join.failure.headline");

            // Unlike success, every other request type still gets a generic failure description
            // here.
            switch ((int)adventureClubsRequest.RequestType) {
                case AdventureClubRequestType.Enum.INVITE_REQUEST: {
                    ShowDescription(localizationService.GetText("inbox.family.request.message.family_invite_failure", new LocaParam("family_name", adventureClubsRequest.club_name)));
                    ShowCrest(this.adventureClubsRequest.crest_id);
                    break;
                }
                case AdventureClubRequestType.Enum.JOIN_REQUEST: {
                    ShowDescription(localizationService.GetText("inbox.family.request.message.family_join_failure", new LocaParam("first_name", senderSocialInfo.first_name)));
                    ShowUserProfilePicture(this.senderSocialInfo);
                    break;
                }
                default: {
                    ShowDescription(localizationService.GetText("popup.families.ask_to_join.failure.headline_b"));
                    break;
                }
            }
            
            ShowStatusIcon(statusRejected);
            descriptionLabel.gameObject.SetActive(true);
        }

        private void ShowDescription(string description) {
            this.descriptionLabel.text = description;
            this.descriptionLabel.gameObject.SetActive(true);
        }

        private void ShowClubName(string clubName) {
            this.clubNameLabel.text = clubName;
            this.clubNameLabel.gameObject.SetActive(true);
        }
        
        /// <summary>
        /// Crest and sender picture share one container: each is created once on first use and
        /// reused, and showing one hides the other.
        /// </summary>
        private void ShowCrest(string crestId) {
            this.subjectContainer.gameObject.SetActive(true);

            if (this.memberProfilePicture != null) {
                this.memberProfilePicture.gameObject.SetActive(false);
            }

            if (this.crestView == null) {
                GameObject crestInstance = GameObject.Instantiate(this.crestPrefab);
                this.crestView = crestInstance.GetComponent<AdventureClubsCrestView>();
                crestInstance.transform.SetParent(this.subjectContainer, worldPositionStays: false);
            }

            this.crestView.SetCrest(crestId);
            this.crestView.gameObject.SetActive(true);
        }

        private void ShowUserProfilePicture(FBUser fbUser) {
            this.subjectContainer.gameObject.SetActive(true);

            if (this.crestView != null) {
                this.crestView.gameObject.SetActive(false);
            }

            if (this.memberProfilePicture == null) {
                this.memberProfilePicture = GameObject.Instantiate(this.senderPicturePrefab);
                memberProfilePicture.transform.SetParent(this.subjectContainer, worldPositionStays: false);
            }

            this.memberProfilePicture.Initialize(fbUser);
            this.memberProfilePicture.gameObject.SetActive(true);
        }

        private void ShowStatusIcon(Sprite statusIcon) {
            // Passing null hides the icon, which Initialize uses to clear any earlier status.
            this.statusIconContainer.gameObject.SetActive(statusIcon != null);
            if (statusIcon != null) {
                this.statusIconContainer.SetSprite(statusIcon);
            }
        }
    }
}
