/*
 * Shows the player's pending club requests in a scrolling table and routes accept and reject taps
 * from each row. Start sorts the requests, creates the two signals every row shares, loads sender
 * profiles, and only then fills the table; the table then calls back through the data-source
 * methods to build rows. Accepting opens a separate popup that performs the request and reports
 * back through a result signal; rejecting goes straight to the request service. When the inbox is
 * disabled, the requests still listed are acknowledged, and the main clubs screen is refreshed if
 * one of them changed membership.
 */
using PearlsPeril.AdventureClubs.Components;
using PearlsPeril.AdventureClubs.Scripts.Inbox;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using Shared.Scripts.DataStructures;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UI;
using Alsanor.UnityFramework;

namespace PearlsPeril.AdventureClubs  {
    public class AdventureClubsInboxUIRoot : ABaseSceneRoot, ITableViewDataSource {
        [Inject]
        public AdventureClubsService adventureClubsService;

        [Inject]
        public AdventureClubsRequestService adventureClubsRequestService;

        [Inject]
        public FriendsService friendsService;

        [Inject]
        public ILocalizationService localizationService;

        [SerializeField]
        private TableView tableView = null;

        [SerializeField]
        private AdventureClubsInboxRequestCell requestCellPrefab = null;

        [SerializeField]
        private TMP_Text noRequestsLabel = null;

        /// <summary>
        /// Working copy of the service's requests, ordered with invite and join requests first;
        /// accepted join requests and rejected requests are removed from it, and it drives the row
        /// count.
        /// </summary>
        private List<AdventureClubRequest> sortedAdventureClubRequests;
        /// <summary>
        /// Sender profiles fetched once in Start; rows look up their sender here by sender id.
        /// </summary>
        private List<FBUser> senderSocialInfos;

        /// <summary>
        /// Only used to give each new row a distinct object name.
        /// </summary>
        private int numInstancesCreated;

        private PPSignal<AdventureClubRequest> acceptRequestSignal;
        private PPSignal<AdventureClubRequest> rejectRequestSignal;

        /// <summary>
        /// Collects listener handles so OnDisable can remove all of them at once.
        /// </summary>
        private readonly DisposableList subscribers = new DisposableList();

        protected override void Awake() {
            base.Awake();
            // Set here so the table already has its data source when Start reloads it.
            this.tableView.DataSource = this;
        }

        /// <summary>
        /// Runs as a coroutine: the table is filled only after the profile request finishes.
        /// </summary>
        IEnumerator Start() {
            noRequestsLabel.gameObject.SetActive(false);

            // OrderBy is a stable sort, so the order within each group is kept. Example: [DISOWN,
            // JOIN_REQUEST, INVITE_ACCEPT, INVITE_REQUEST] gets keys [1, 0, 1, 0] and becomes
            // [JOIN_REQUEST, INVITE_REQUEST, DISOWN, INVITE_ACCEPT].
            this.sortedAdventureClubRequests = this.adventureClubsRequestService.AdventureClubRequests
                .OrderBy((AdventureClubRequest request) => request.RequestType == AdventureClubRequestType.INVITE_REQUEST || request.RequestType == AdventureClubRequestType.JOIN_REQUEST ? 0 : 1)
                .ToList()
            ;

            // Both signals must exist before the first reload, because GetCellForIndex passes them
            // to every row.
            acceptRequestSignal = new PPSignal<AdventureClubRequest>();
            subscribers.Add(acceptRequestSignal.AddDisposableListener(HandleAcceptRequest));

            rejectRequestSignal = new PPSignal<AdventureClubRequest>();
            subscribers.Add(rejectRequestSignal.AddDisposableListener(HandleRejectRequest));

            // The hash set drops repeated senders, so each profile is requested once, and null or
            // empty ids are skipped.
            List<string> senderIds = this.sortedAdventureClubRequests.Select((AdventureClubRequest request) => request.sender_id).Where((string senderId) => !senderId.IsNullOrEmpty()).ToImmutableHashSet().ToList();
            Wooroutine<List<FBUser>> getFacebookUsersForIdsRoutine = friendsService.GetFacebookUsersForIds(senderIds);
            yield return getFacebookUsersForIdsRoutine;
            this.senderSocialInfos = getFacebookUsersForIdsRoutine.ReturnValue;

            // senderSocialInfos must be assigned before this point; GetCellForIndex calls Find on
            // it, which would throw on a null list.
            yield return ReloadTable();
        }

        protected override void OnEnable() {
            // The back button closes the inbox; this listener is disposed with the others in
            // OnDisable.
            subscribers.Add(onBackButtonSignal.AddDisposableListener(ClosePopup));
            base.OnEnable();
        }

        protected override void OnDisable() {
            // Only requests still in the list are acknowledged here; requests removed after a
            // reject or a successful join accept are not passed again.
            this.adventureClubsRequestService.AcknowledgeAdventureClubRequests(this.sortedAdventureClubRequests);

            // These three types change club membership, so the active tab of the main clubs screen
            // is reloaded to show the new state.
            List<AdventureClubRequestType> requestTypesInQueue = sortedAdventureClubRequests.Select((AdventureClubRequest request) => request.RequestType).ToList();
            if (requestTypesInQueue.Contains(AdventureClubRequestType.JOIN_ACCEPT) || requestTypesInQueue.Contains(AdventureClubRequestType.DISOWN) || requestTypesInQueue.Contains(AdventureClubRequestType.INVITE_ACCEPT)) {
                AdventureClubsTabNavigation tabNavigation = sceneManager.Get<AdventureClubsUIRoot>().TabNavigation;
                tabNavigation.ReloadActiveTab();
            }

            subscribers.Dispose();
            base.OnDisable();
        }

        private void ClosePopup() {
            CloseView();
        }

        public int GetNumberOfCellsForTableView() {
            return this.sortedAdventureClubRequests.Count;
        }

        public ATableViewDataCell GetCellForIndex(int index) {
            AdventureClubsInboxRequestCell tableViewDataCell = tableView.GetReusableCell(this.requestCellPrefab.reusableId) as AdventureClubsInboxRequestCell;
            if (tableViewDataCell == null) {
                tableViewDataCell = GameObject.Instantiate(requestCellPrefab);
                tableViewDataCell.name = $"AdventureClubsInboxRequestCell_item_{++numInstancesCreated}";
                tableViewDataCell.reusableId = "AdventureClubsInboxRequestCell_item";
            }

            AdventureClubRequest request = sortedAdventureClubRequests[index];
            FBUser findSocialInfo = this.senderSocialInfos.Find((FBUser user) => user.id == request.sender_id);
            tableViewDataCell.Initialize(request, findSocialInfo, acceptRequestSignal, rejectRequestSignal);
            return tableViewDataCell;
        }

        /// <summary>
        /// Returns no layout element for any row.
        /// </summary>
        public LayoutElement GetLayoutElementForIndex(int index) {
            return null;
        }

        /// <summary>
        /// An invite for a player who already has a club first asks whether to leave it; every
        /// other accept goes straight to the popup that performs the accept.
        /// </summary>
        private void HandleAcceptRequest(AdventureClubRequest request) {
            if (request.RequestType == AdventureClubRequestType.INVITE_REQUEST && this.adventureClubsService.HasClub) {
                ShowJoinAnotherClubConfirmationDialog(request);
            } else {
                ShowRequestDialogPopup(request);
            }
        }

        private void ShowJoinAnotherClubConfirmationDialog(AdventureClubRequest request) {
            sceneManager.LoadScene<GenericNotificationPopupRoot>(true, (GenericNotificationPopupRoot root) => {
                GenericNotificationPopupParameters parameters = new GenericNotificationPopupParameters(
                    titleText: localizationService.GetText("popup.families.leave_family"),
                    bodyText: localizationService.GetText("popup.families.invite.already_member_inbox", new LocaParam("new_club_name", request.club_name)),
                    leftButtonText: localizationService.GetText("popup.families.family.stay"),
                    rightButtonText: localizationService.GetText("popup.families.family.leave"),
                    windowMode: GenericNotificationPopupParameters.WindowMode.Dialog
                );
                parameters.leftButtonColor = GenericNotificationPopupParameters.ButtonColor.Red;

                root.Show(parameters);
                // Only button id 1 continues to the accept popup; any other id leaves the request
                // untouched in the inbox.
                root.buttonClickedSignal.AddListener((int buttonId) => {
                    if (buttonId == 1) {
                        ShowRequestDialogPopup(request);
                    }
                });
            });
        }

        /// <summary>
        /// The popup performs the accept as soon as Initialize runs and dispatches its outcome on
        /// resultSignal when it is disabled.
        /// </summary>
        private void ShowRequestDialogPopup(AdventureClubRequest request) {
            sceneManager.LoadSceneAndAwaitInitialization<AdventureClubsRequestDialoguePopupUIRoot>().OnComplete += delegate (Wooroutine<AdventureClubsRequestDialoguePopupUIRoot> wooRoutine) {
                FBUser findSocialInfo = this.senderSocialInfos.Find((FBUser user) => user.id == request.sender_id);

                PPSignal<bool> resultSignal = new PPSignal<bool>();
                resultSignal.AddListener((bool result) => {
                    // A failed or unfinished accept changes nothing here, so the request stays in
                    // the list.
                    if (!result) {
                        return;
                    }

                    switch((int)request.RequestType) {
                        // After joining a club, the clubs screen shows the player's own club tab
                        // and the inbox closes.
                        case AdventureClubRequestType.Enum.INVITE_REQUEST: {
                            AdventureClubsTabNavigation tabNavigation = sceneManager.Get<AdventureClubsUIRoot>().TabNavigation;
                            tabNavigation.UpdateVisibleTabs();
                            tabNavigation.SetActiveTab(AdventureClubTabType.MyClub);

                            ClosePopup();
                            break;
                        }
                        // A handled join request leaves the list so it is neither shown again nor
                        // acknowledged in OnDisable; other request types fall through without a
                        // change.
                        case AdventureClubRequestType.Enum.JOIN_REQUEST: {
                            this.sortedAdventureClubRequests.Remove(request);
                            StartCoroutine(ReloadTable());
                            break;
                        }
                    }
                });

                wooRoutine.ReturnValue.Initialize(request, findSocialInfo, resultSignal);
            };
        }

        private void HandleRejectRequest(AdventureClubRequest request) {
            // Removed locally before the service call, so the reload below shows the table without
            // this row.
            sortedAdventureClubRequests.Remove(request);
            this.adventureClubsRequestService.RejectAdventureClubRequest(request);
            StartCoroutine(ReloadTable());
        }

        private IEnumerator ReloadTable() {
            // The empty-state label is shown exactly when no rows are left, for example after the
            // last request is rejected.
            noRequestsLabel.gameObject.SetActive(this.GetNumberOfCellsForTableView() <= 0);
            yield return this.StartCoroutine(this.tableView.ReloadRoutine());
        }
    }
}
