/*
 * Hosts a profile popup in one of two modes. In club mode it instantiates a club profile view for
 * a given club id, and in member mode it instantiates a member profile view. The two Initialize
 * overloads choose the mode. The child views report back through callbacks: a successful join
 * closes the popup and switches the clubs UI to the Quest tab, and a successful expel closes it
 * and reloads the active tab. The back button closes the popup while it is enabled.
 */
using PearlsPeril.AdventureClubs.Components;
using PearlsPeril.AdventureClubs.Expel;
using PearlsPeril.Localization;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs.Profile
{
    public class AdventureClubsProfilePopupUIRoot : ABaseSceneRoot
    {
        [Inject] public ILocalizationService localization;

        [SerializeField] private Button backToIslandButton;

        [SerializeField] private RectTransform contentContainer;

        [SerializeField] private TMPro.TMP_Text profileHeaderLabel;

        [SerializeField] private AdventureClubsClubProfileView clubProfilePrefab;

        [SerializeField] private AdventureClubsMemberProfileView memberProfilePrefab;

        /// <summary>
        /// The back-button listener is tied to enable and disable, so a disabled popup no longer
        /// reacts to back presses.
        /// </summary>
        protected override void OnEnable()
        {
            onBackButtonSignal.AddListener(ClosePopup);
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            onBackButtonSignal.RemoveListener(ClosePopup);
            base.OnDisable();
        }

        public void Initialize(int clubId)
        {
            SetupClubProfile(clubId);
        }

        public void Initialize(AdventureClubModel club, AdventureClubMemberModel member)
        {
            SetupMemberProfile(club, member);
        }

        /// <summary>
        /// ClubId is assigned right after Instantiate, which is still before the view's Start runs
        /// and loads the club; Awake, which runs during Instantiate, does not read it.
        /// </summary>
        private void SetupClubProfile(int clubId)
        {
            SetIslandButton(false);
            SetHeaderLabel("popup.families.club_profile");

            var clubProfile = Instantiate(clubProfilePrefab);
            clubProfile.ClubId = clubId;
            clubProfile.transform.SetParent(contentContainer, false);
            clubProfile.onPlayerJoinedClub.AddListener(HandleOnPlayerJoinedClub);
        }

        private void SetupMemberProfile(AdventureClubModel club, AdventureClubMemberModel member)
        {
            SetIslandButton(false);
            SetHeaderLabel("popup.families.member_profile");
            var memberProfile = Instantiate(memberProfilePrefab);
            memberProfile.transform.SetParent(contentContainer, false);
            // The expel callback captures the club and member passed in here, ignoring the
            // argument the member view supplies.
            memberProfile.Init(member, _ => HandleOnExpelMemberClicked(club, member));
        }

        private void HandleOnExpelMemberClicked(AdventureClubModel club, AdventureClubMemberModel member)
        {
            // The flow reports its outcome through HandleOnMemberExpelled, and it runs as a
            // coroutine on this popup.
            var flow = new AdventureClubsExpelFlow(club, member, HandleOnMemberExpelled);
            Context.Inject(flow);
            StartCoroutine(flow.ExecuteAsWooroutine());
        }

        /// <summary>
        /// A cancelled or failed expel leaves the popup open; only a true result closes it and
        /// reloads the active tab so the member list updates.
        /// </summary>
        private void HandleOnMemberExpelled(bool wasMemberExpelled)
        {
            if (wasMemberExpelled)
            {
                ClosePopup();
                AdventureClubsTabNavigation tabs = sceneManager.Get<AdventureClubsUIRoot>().TabNavigation;
                tabs.ReloadActiveTab();
            }
        }

        /// <summary>
        /// Visible tabs are recomputed before the Quest tab is selected, since joining a club can
        /// change which tabs exist.
        /// </summary>
        private void HandleOnPlayerJoinedClub()
        {
            ClosePopup();
            AdventureClubsTabNavigation tabs = sceneManager.Get<AdventureClubsUIRoot>().TabNavigation;
            tabs.UpdateVisibleTabs();
            tabs.SetActiveTab(AdventureClubTabType.Quest);
        }

        private void SetIslandButton(bool active)
        {
            backToIslandButton.gameObject.SetActive(active);
        }

        private void SetHeaderLabel(string txtKey)
        {
            profileHeaderLabel.text = localization.GetText(txtKey);
        }

        private void ClosePopup()
        {
            CloseView();
        }
    }
}
