/*
 * Shows one adventure club's profile: it loads the club's details, fills the name, stats,
 * description, crest and member table, and shows the join, invite, send-energy, settings and leave
 * buttons that fit the player's relation to the club. Start drives the sequence: it waits for
 * GetClubDetail, then runs the Set methods, which read the loaded club field, and only then
 * reveals the content and reloads the table. Button handlers open other popup scenes and hand them
 * the same club, and the join flow reports success through onPlayerJoinedClub. Every listener
 * added here goes into one disposable list, which is released when the view is destroyed.
 */
using System.Collections;
using PearlsPeril.AdventureClubs.ClubCreation;
using PearlsPeril.AdventureClubs.Components;
using PearlsPeril.AdventureClubs.ClubSettings;
using PearlsPeril.AdventureClubs.Expel;
using PearlsPeril.AdventureClubs.Join;
using PearlsPeril.AdventureClubs.Leave;
using PearlsPeril.AdventureClubs.Shared;
using PearlsPeril.GameState;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using UnityEngine.Events;
using Alsanor.Signals;

namespace PearlsPeril.AdventureClubs.Profile
{
    public class AdventureClubsClubProfileView : ContextBehaviour, Alsanor.UI.ITableViewDataSource
    {
        [Inject] public ILocalizationService localization;

        [Inject] public AdventureClubsService adventureClubsService;

        [Inject] public IPlayerPrefsService playerPrefsService;

        [Inject] public TrackingService trackingService;

        [Inject] public Alsanor.Coroutines.IWooroutineRunner wooroutineRunner;

        [Inject] public Alsanor.UnityFramework.ISceneManager sceneManager;

        [SerializeField] private CanvasGroup content;

        [SerializeField] private GameObject preloader;

        [SerializeField] private Text clubNameLabel;

        [SerializeField] private TMPro.TMP_Text clubStatsMembersLabel;

        [SerializeField] private TMPro.TMP_Text clubStatsActivityLabel;

        [SerializeField] private Text clubDescriptionLabel;

        [SerializeField] private TMPro.TMP_Text clubMembersLabel;

        [SerializeField] private TMPro.TMP_Text clubMutualFriendsLabel;

        [SerializeField] private RectTransform crestContainer;

        [SerializeField] private GameObject crestPrefab;

        [SerializeField] private Button settingsButton;

        [SerializeField] private Button joinButton;

        [SerializeField] private Button joinInfoButton;

        [SerializeField] private Button inviteButton;

        [SerializeField] private Button sendEnergyButton;

        [SerializeField] private Button leaveClubButton;

        [SerializeField] private Alsanor.UI.TableView tableView;

        [SerializeField] private AdventureClubsMemberItemView memberPrefab;

        /// <summary>
        /// Dispatched only when the join flow reports a successful join; the hosting popup listens
        /// to close itself and switch tabs.
        /// </summary>
        public PPSignal onPlayerJoinedClub = new PPSignal();

        /// <summary>
        /// Collects every disposable click listener the view adds, including those on reused table
        /// cells, so OnDestroy can release them all at once.
        /// </summary>
        private readonly global::Shared.Scripts.DataStructures.DisposableList subscribers =
            new global::Shared.Scripts.DataStructures.DisposableList();

        private int clubId;

        /// <summary>
        /// Zero means no id was assigned, so the getter falls back to the player's own club and
        /// caches it; for example, an unset view with MyClubId 42 loads and tracks club 42.
        /// </summary>
        public int ClubId
        {
            private get
            {
                if (clubId == 0)
                {
                    clubId = adventureClubsService.MyClubId;
                }

                return clubId;
            }
            set { clubId = value; }
        }

        /// <summary>
        /// Stays null until GetClubDetail finishes; every Set method and the table data source read
        /// it, so none of them may run before loading completes.
        /// </summary>
        private AdventureClubModel club;

        /// <summary>
        /// Only used to give freshly instantiated member cells distinct names.
        /// </summary>
        private int numInstancesCreated;
        private bool isPlayerHeadOfClub;

        private GameObject crest;

        /// <summary>
        /// Injection must happen here, before Start reads the injected services, and the content
        /// stays fully transparent until the club data is displayed.
        /// </summary>
        private void Awake()
        {
            Context.Inject(this);

            tableView.DataSource = this;

            content.alpha = 0f;
        }

        /// <summary>
        /// The crest is instantiated by this view, so it is destroyed here along with all click
        /// subscriptions.
        /// </summary>
        private void OnDestroy()
        {
            Destroy(crest);
            ClearObservers();
        }

        /// <summary>
        /// Runs as a coroutine, so the preloader stays visible while the club detail request is
        /// pending.
        /// </summary>
        private IEnumerator Start()
        {
            preloader.SetActive(true);

            yield return GetClubDetail();
            
            // With no club loaded, nothing is filled in, so the content keeps alpha 0 and the
            // preloader stays active.
            if(club == null)
                yield break;

            // Must be set before SetSettingsButton and before the table reload, because both the
            // settings button and the per-cell expel buttons depend on it.
            isPlayerHeadOfClub = adventureClubsService.IsPlayerHeadOfClub(club.ClubId);

            SetClubName();
            SetClubStats();
            SetClubDescription(club.Description);
            SetCrest(club.CrestId);
            SetMembersAmount();
            SetJoinButtons();
            SetMutualFriends();
            SetInviteButton();
            SetSettingsButton();
            SetLeaveButton();
            SetSendEnergyButton();
            Track();

            preloader.SetActive(false);
            content.alpha = 1f;

            // Reloaded last because the cell count and cell contents come from the club just
            // loaded.
            yield return tableView.ReloadRoutine();
        }

        /// <summary>
        /// Called once after the settings popup saves; only the description and crest are refreshed
        /// from the edited data.
        /// </summary>
        private void UpdateAfterClubEdit(ClubData club)
        {
            SetClubDescription(club.Description);
            SetCrest(club.CrestId);
        }

        private void ClearObservers()
        {
            subscribers.Dispose();
        }

        /// <summary>
        /// Invite is offered only for the player's own club while it has a free slot; for example,
        /// 30 of 30 members hides the button.
        /// </summary>
        private void SetInviteButton()
        {
            var isMyClub = (club.ClubId == adventureClubsService.MyClubId);
            var hasSpaceLeft = club.CurrentMembers < club.MaxMembers;
            var isInviteButtonVisible = isMyClub && hasSpaceLeft;

            inviteButton.gameObject.SetActive(isInviteButtonVisible);
            subscribers.Add(inviteButton.onClick.AddDisposableListener(HandleOnInviteClick));
        }

        private void SetSendEnergyButton()
        {
            var isMyClub = (club.ClubId == adventureClubsService.MyClubId);

            sendEnergyButton.gameObject.SetActive(isMyClub);
            // The listener is added even when the button is hidden, so it only fires once the
            // button is visible.
            subscribers.Add(sendEnergyButton.onClick.AddDisposableListener(HandleOnSendEnergyClick));
        }

        private void SetSettingsButton()
        {
            settingsButton.gameObject.SetActive(isPlayerHeadOfClub);
            if (isPlayerHeadOfClub)
                subscribers.Add(settingsButton.onClick.AddDisposableListener(HandleOnSettingsClick));
        }

        private void SetLeaveButton()
        {
            var showLeaveButton = adventureClubsService.IsMyClub(club.ClubId);
            leaveClubButton.gameObject.SetActive(showLeaveButton);
            if (showLeaveButton)
                subscribers.Add(leaveClubButton.onClick.AddDisposableListener(HandleOnLeaveClick));
        }

        private void HandleOnSendEnergyClick()
        {
            // The club is handed over only after the popup scene finishes initializing; this call
            // passes the send-energy request type, while the invite handler relies on Init's
            // default.
            sceneManager.LoadSceneAndAwaitInitialization<AdventureClubsMFSUIRoot>(true)
                .OnComplete += (Wooroutine<AdventureClubsMFSUIRoot> rootWoo) =>
            {
                AdventureClubsMFSUIRoot root = rootWoo.ReturnValue;
                root.Init(club, FacebookRequestService.RequestType.send_energy);
            };
        }

        private void HandleOnInviteClick()
        {
            sceneManager.LoadSceneAndAwaitInitialization<AdventureClubsMFSUIRoot>(true)
                .OnComplete += (Wooroutine<AdventureClubsMFSUIRoot> rootWoo) =>
            {
                AdventureClubsMFSUIRoot root = rootWoo.ReturnValue;
                root.Init(club);
            };
        }

        private void HandleOnSettingsClick()
        {
            sceneManager
                .LoadSceneAndAwaitInitialization<AdventureClubsClubSettingsPopupUIRoot>(true)
                .OnComplete += rootWoo =>
                {
                    // The listener is added with AddListenerOnce, so one save triggers one refresh
                    // of this view.
                    rootWoo.ReturnValue.Init(club);
                    rootWoo.ReturnValue.onSavedChanges.AddListenerOnce(UpdateAfterClubEdit);
                };
        }

        private void HandleOnLeaveClick()
        {
            sceneManager.LoadSceneAndAwaitInitialization<GenericNotificationPopupRoot>(true)
                .OnComplete += (Wooroutine<GenericNotificationPopupRoot> rootWoo) =>
            {
                var notificationModel = new GenericNotificationPopupParameters(
                    localization.GetText("popup.families.family.leave_title"),
                    localization.GetText("popup.families.family.leave_confirm3"),
                    localization.GetText("popup.families.family.cancel"),
                    localization.GetText("popup.families.family.leave"),
                    GenericNotificationPopupParameters.WindowMode.Dialog);
                notificationModel.leftButtonColor = GenericNotificationPopupParameters.ButtonColor.Red;
                notificationModel.rightButtonColor = GenericNotificationPopupParameters.ButtonColor.Green;
                // Only button id 1 starts leaving; any other button just lets the dialog close
                // without action.
                rootWoo.ReturnValue.buttonClickedSignal.AddListenerOnce(buttonId =>
                {
                    if (buttonId == 1)
                        StartCoroutine(LeaveClub());
                });
                rootWoo.ReturnValue.Show(notificationModel);
            };
        }

        /// <summary>
        /// If the player has no member entry in this club, the leave flow is skipped, but
        /// navigation in the clubs UI is still restarted.
        /// </summary>
        private IEnumerator LeaveClub()
        {
            AdventureClubMemberModel playerMemberModel =
                adventureClubsService.GetPlayerMemberModelOrNull(club);

            if (playerMemberModel != null)
            {
                var flow = new AdventureClubsLeaveFlow(club, playerMemberModel);
                Context.Inject(flow);
                yield return flow.ExecuteAsWooroutine();
            }

            sceneManager.Get<AdventureClubsUIRoot>().StartNavigation();
        }

        /// <summary>
        /// Join is shown for every club but the player's own and is only clickable while the player
        /// has no club; a player already in another club also sees the info button that explains
        /// why joining is blocked.
        /// </summary>
        private void SetJoinButtons()
        {
            joinButton.gameObject.SetActive(!adventureClubsService.IsMyClub(club.ClubId));
            joinButton.interactable = !adventureClubsService.HasClub;

            joinInfoButton.gameObject.SetActive(
                adventureClubsService.HasClub && !adventureClubsService.IsMyClub(club.ClubId));

            subscribers.Add(joinInfoButton.onClick.AddDisposableListener(HandleOnJoinInfoClick));
            subscribers.Add(joinButton.onClick.AddDisposableListener(HandleOnJoinClick));
        }

        private void HandleOnJoinInfoClick()
        {
            var message = localization.GetText("popup.families.invite.already_member2");
            var okText = localization.GetText("button.ok");
            sceneManager.LoadScene<GenericNotificationPopupRoot>(true, delegate(GenericNotificationPopupRoot root)
            {
                var notificationModel = new GenericNotificationPopupParameters(null, message, okText, null,
                    GenericNotificationPopupParameters.WindowMode.Popup);
                root.Show(notificationModel);
            });
        }

        private void HandleOnJoinClick()
        {
            StartCoroutine(ShowJoinDialoguePopup());
        }

        /// <summary>
        /// Waits for the dialogue popup scene to load before starting the join flow, which
        /// presumably fills that popup; only a true result dispatches onPlayerJoinedClub.
        /// </summary>
        private IEnumerator ShowJoinDialoguePopup()
        {
            var popup =
                sceneManager.LoadSceneAndAwaitInitialization<AdventureClubsGenericDialoguePopupUIRoot>(true);

            yield return popup;

            var resultSignal = new PPSignal<bool>();

            resultSignal.AddListenerOnce(result =>
            {
                if (result)
                {
                    onPlayerJoinedClub.Dispatch();
                }
            });

            var flow = new AdventureClubsJoinFlow(club, resultSignal);
            Context.Inject(flow);

            yield return flow.ExecuteAsWooroutine();
        }

        /// <summary>
        /// Runs the service request through the wooroutine runner and stores its return value,
        /// which may be null, in the club field.
        /// </summary>
        private IEnumerator GetClubDetail()
        {
            Wooroutine<AdventureClubModel> clubCoroutine =
                wooroutineRunner.StartWooroutine<AdventureClubModel>(adventureClubsService.GetClubDetail(this.ClubId));

            yield return clubCoroutine;

            club = clubCoroutine.ReturnValue;
        }

        /// <summary>
        /// Zero friends hides the label. Exactly one uses the singular text key, and more use the
        /// plural one. The count is passed as the "amount" parameter and the result is wrapped in
        /// parentheses, for example "(3 …)".
        /// </summary>
        private void SetMutualFriends()
        {
            if (club.MutualFriends.Count <= 0)
            {
                clubMutualFriendsLabel.gameObject.SetActive(false);
                return;
            }

            string friendsStrKey = club.MutualFriends.Count <= 1 ?
                "popup.families.community_tab.friend" :
                "popup.families.community_tab.friends";

            clubMutualFriendsLabel.text = string.Format("({0})",
                localization.GetText(friendsStrKey, new LocaParam("amount", club.MutualFriends.Count.ToString())));
        }

        private void SetMembersAmount()
        {
            // Produces text such as "12/30 members", using the localized word after the counts.
            clubMembersLabel.text = string.Format("{0}/{1} {2}",
                club.CurrentMembers.ToString(),
                club.MaxMembers.ToString(),
                localization.GetText("popup.families.community_tab.members")
            );
        }

        private void SetClubName()
        {
            clubNameLabel.text = club.Name;
        }

        private void SetClubStats()
        {
            clubStatsMembersLabel.text = string.Format(
                "{0}/{1}",
                club.CurrentMembers.ToString(),
                club.MaxMembers.ToString()
            );

            clubStatsActivityLabel.text = string.Format(
                "{0}/{1}",
                club.Activity.ToString(),
                localization.GetText("popup.ios.dailypuzzle.day")
            );
        }

        /// <summary>
        /// The crest object is created once and parented without keeping world position, so it
        /// takes the container's layout; later calls, such as after a settings edit, only change
        /// its crest id.
        /// </summary>
        private void SetCrest(string crestId)
        {
            if (crest == null)
            {
                crest = Instantiate(crestPrefab);
                crest.transform.SetParent(crestContainer, false);
            }

            crest.GetComponent<AdventureClubsCrestView>().SetCrest(crestId);
        }

        private void SetClubDescription(string description)
        {
            clubDescriptionLabel.text = description;
        }

        /// <summary>
        /// Uses the ClubId property, so an unset id is tracked against the player's own club.
        /// </summary>
        private void Track()
        {
            var isMyClub = adventureClubsService.IsMyClub(ClubId);
            trackingService.Track(
                isMyClub ? "ui_usage__families_open_details_own" : "ui_usage__families_open_details_other"
            );
        }

        /// <summary>
        /// Returns the capacity rather than the current member count, so the table also shows empty
        /// slots for free places.
        /// </summary>
        public int GetNumberOfCellsForTableView()
        {
            return club.MaxMembers;
        }

        /// <summary>
        /// Reuses a pooled cell when the table has one; otherwise it creates a new one named with a
        /// running counter, for example MemberItem_1 for the first.
        /// </summary>
        public Alsanor.UI.ATableViewDataCell GetCellForIndex(int index)
        {
            var cell =
                tableView.GetReusableCell(memberPrefab.reusableId) as
                    AdventureClubsMemberItemView;

            if (!cell)
            {
                cell = Instantiate(memberPrefab);
                cell.name = string.Format("MemberItem_{0}", (++numInstancesCreated).ToString());
                cell.reusableId = "member_item";
            }

            // Indices past the member list become empty slots; with 12 members and a capacity of
            // 30, indices 12 to 29 get a null member.
            var member = index >= club.Members.Count ? null : club.Members[index];

            // Clears whatever a reused cell showed for its previous index before it is initialized
            // again.
            cell.CleanUp();

            cell.Init(member);
            // Only the head of the club gets clickable cells, and never on their own entry or on
            // an empty slot.
            if (isPlayerHeadOfClub && member != null && member.UID != playerPrefsService.Auth.userId)
            {
                cell.EnableButton(true);
                subscribers.Add(cell.OnClicked.AddDisposableListener(HandleCellClicked));

            }

            return cell;
        }

        /// <summary>
        /// Opens the profile popup in member mode for the clicked cell's member, which leads to the
        /// popup's expel option.
        /// </summary>
        private void HandleCellClicked(AdventureClubsMemberItemView cell)
        {
            sceneManager.LoadSceneAndAwaitInitialization<AdventureClubsProfilePopupUIRoot>(true, true)
                .OnComplete += delegate(Wooroutine<AdventureClubsProfilePopupUIRoot> wooRoutine)
                {
                    wooRoutine.ReturnValue.Initialize(club, cell.Member);
                };
        }

        public UnityEngine.UI.LayoutElement GetLayoutElementForIndex(int index)
        {
            return null;
        }
    }
}
