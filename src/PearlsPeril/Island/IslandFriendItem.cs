/*
 * Fills one row of the friends bar from a UserItemVO in one of three layouts: the player's own
 * row, a friend with a visit button and a send-energy button, or an invitable friend with an
 * invite button. The table view reuses rows, so Init first drops the old click handlers, and each
 * case sets the visibility and sprites it needs. Clicking visit tracks the action and asks
 * FriendsService to open that friend's island. Clicking invite opens the notifications inbox
 * popup, set up to ask this user for energy.
 */
using PearlsPeril.Localization;
using PearlsPeril.MultiFriendSelector;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.UI;
using PearlsPeril.Tracking;
using Alsanor.Coroutines;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    public class IslandFriendItem : ATableViewDataCell
    {
        public Text userName;
        public FacebookUserPicture fbUserPic;

        public GameObject masteryBar;
        public TextMeshProUGUI masteryCount;

        public Button actionBtn;
        public Image actionBtnImage;
        public TextMeshProUGUI actionBtnText;
        public Sprite greenBtnSprite;
        public Sprite blueBtnSprite;
        public Sprite grayBtnSprite;

        public Image backgroundImage;
        public Sprite regularBackgroundSprite;
        public Sprite goldenBackgroundSprite;

        public Image badgesBackground;
        public Button sendEnergyBtn;

        /// <summary>
        /// The row's current data; Init sets it, and the click handlers and NotifyBecameVisible
        /// read it.
        /// </summary>
        private UserItemVO user;
        private SendEnergyButton sendEnergy;

        [Inject]
        public TrackingService trackingService;
        [Inject]
        public ILocalizationService localizationService;
        [Inject]
        public FriendsService friendsService;
        [Inject]
        public Alsanor.UnityFramework.ISceneManager sceneManager;

        /// <summary>
        /// Channel values are written as 0–255 divided by 255; friend rows and the player row get
        /// different badge backgrounds.
        /// </summary>
        private readonly Color badgesFriendBgColor = new Color(150f /255,49f/255,0);
        private readonly Color badgesUserBgColor = new Color(68f/255,42f/255,23f/255);
        
        void Awake()
        {
            // The panel instantiates this cell, so the cell injects its own services here; every
            // send-energy request from this row is tracked with the friends-bar source.
            ContextBehaviour.Context.Inject(this);
            sendEnergy = sendEnergyBtn.GetComponent<SendEnergyButton>();
            sendEnergy.RequestTrackingSource = TrackingSource.REQUEST_SEND_ENERGY_FROM_FRIENDSBAR;
        }

        public void Init(UserItemVO user)
        {
            // A reused cell may still hold the visit or invite handler from its previous row.
            RemoveListeners();
            this.user = user;

            userName.text = user.fbUser.first_name;

            switch (user.userType)
            {
                case UserItemVO.UserType.PLAYER:
                    // The player row hides the action and energy buttons. SetBadge turns
                    // masteryBar back on, as an invite cell may be reused here.
                    actionBtn.gameObject.SetActive(false);
                    sendEnergyBtn.gameObject.SetActive(false);
                    masteryCount.text = user.backendUser.badges.ToString();
                    backgroundImage.SetSprite(goldenBackgroundSprite);
                    SetBadge(badgesUserBgColor);
                    break;
                case UserItemVO.UserType.FRIEND:
                    // Tells the send-energy button which user is the receiver.
                    sendEnergy.ReceiverId = user.id;
                    actionBtn.gameObject.SetActive(true);
                    sendEnergyBtn.gameObject.SetActive(true);
                    masteryCount.text = user.backendUser.badges.ToString();
                    actionBtnText.text = localizationService.GetText("button.iso.visit_friend");

                    if (!friendsService.IsVisitingFriendDisabled)
                    {
                        // The friend being visited now gets a gray button with no handler, so that
                        // friend cannot be visited again; any other friend gets a green, clickable
                        // button.
                        if (user.fbUser.id != friendsService.VisitedFriendsFacebookId)
                        {
                            actionBtnImage.SetSprite(greenBtnSprite);
                            actionBtn.onClick.AddListener(HandleVisit);
                        }
                        else
                        {
                            actionBtnImage.SetSprite(grayBtnSprite);
                        }
                    }
                    else
                    {
                        // With visiting disabled, the button's image is hidden while the button
                        // object itself stays active.
                        actionBtnImage.gameObject.SetActive(false);
                    }

                    backgroundImage.SetSprite(regularBackgroundSprite);

                    SetBadge(badgesFriendBgColor);
                    break;
                case UserItemVO.UserType.INVITABLE:
                    masteryBar.SetActive(false);
                    sendEnergyBtn.gameObject.SetActive(false);
                    actionBtn.gameObject.SetActive(true);
                    actionBtnImage.SetSprite(blueBtnSprite);
                    actionBtn.onClick.AddListener(HandleInvite);
                    actionBtnText.text = localizationService.GetText("ios.friendsbar.invite_button");
                    backgroundImage.SetSprite(regularBackgroundSprite);
                    break;
            }
        }

        public void NotifyBecameVisible()
        {
            // Init must have run first, since the picture is loaded by the stored user's Facebook
            // id.
            fbUserPic.LoadUserImage(user.fbUser.id);
        }

        private void SetBadge(Color color)
        {
            masteryBar.SetActive(true);
            badgesBackground.gameObject.SetActive(true);
            badgesBackground.color = color;
        }

        private void HandleVisit()
        {
            trackingService.Track("ui_usage__visit_friends_fb");
            friendsService.VisitFriendIsland(user);
        }

        private void HandleInvite()
        {
            // The popup's Init runs only after the scene has finished initializing, and it passes
            // this user's id as the request target.
            sceneManager.LoadSceneAndAwaitInitialization<NotificationsInboxPopupRoot>()
                .OnComplete += mfsWoo => mfsWoo.ReturnValue.Init(FacebookRequestService.RequestType.ask_energy, false, user.id);
        }


        private void RemoveListeners()
        {
            actionBtn.onClick.RemoveListener(HandleVisit);
            actionBtn.onClick.RemoveListener(HandleInvite);
        }
    }
}
