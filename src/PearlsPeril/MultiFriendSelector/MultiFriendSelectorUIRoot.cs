/*
 * Root for the friend-selector scene, with a Send tab and an Inbox tab. When the player has
 * Facebook user data, it shows the content, sets up the inbox grid and asks for app requests,
 * updating the inbox count label as they arrive. Without that data, it shows the login panel
 * instead. The shared send button acts on whichever tab is active. The back button closes the
 * scene while it is enabled.
 */
namespace PearlsPeril.MultiFriendSelector
{
	using UnityEngine;
	using PearlsPeril.Shared;
	using UnityEngine.UI;
	using MinMVC;
	using System.Linq;
	using UnityEngine.Events;
	using Facebook.Unity;
	using System;
    using PearlsPeril.Localization;
	using TMPro;

	public class MultiFriendSelectorUIRoot : ASceneRoot
	{
		[SerializeField] private GameObject panelContent;
		[SerializeField] private GameObject panelFacbookLogin;

        [SerializeField] private GameObject contentSend;
        [SerializeField] private GameObject contentInbox;

        [SerializeField] private MFSFacebookSendGrid sendGrid;
		
		[SerializeField] private MFSInboxGrid inboxGrid;

		[SerializeField] private ToggleGroup tabsGroup;
        [SerializeField] private GameObject selectAllPanel;
        [SerializeField] private TextMeshProUGUI inboxIndicatorLabel;
  
		[SerializeField] private Alsanor.UI.TableView tableView;


		[Inject] public TrackingService trackingService;
		[Inject] public FacebookService facebookService;
		[Inject] public FriendsService friendsService;
		[Inject] public LocalizationService localizationService;

		[SerializeField] private Button sendButton;

		public enum Tab
		{
			Send,
			Inbox,
		}

		MFSService mfsService;

		public MFSSkinHelper SkinHelper
		{
			get 
			{
				return GetComponentInChildren<MFSSkinHelper>();
			}
		}

		public Button SendButton
		{
			get
			{
				return sendButton;
			}
		}

		/// <summary>
		/// Created on first use and then reused, so both grids work from the same MFSService.
		/// </summary>
		private MFSService DataSource
		{
			get
			{
				if(mfsService == null)
				{
					mfsService = new MFSService(friendsService, facebookService, localizationService);
				}
				return mfsService;
			}
		}

        public void Init(FacebookRequestService.RequestType requestType, string forcedPlayerId = null, string spec = null)
        {
			// The send grid is set up only when user data exists; the Send tab is shown either
			// way.
			if(facebookService.HasUserData)
			{
				sendGrid.Init(requestType, DataSource, forcedPlayerId, spec);
			}
		   
            ChangeContent(Tab.Send);
        }

        protected override void Awake()
        {
            base.Awake();

			tabsGroup.AddChangedListener(NavigationChanged);
			sendButton.onClick.AddListener(SendButtonClicked);
		}

        protected override void Go()
		{
			var loadingData = facebookService.HasUserData;

			panelContent.SetActive(loadingData);
			panelFacbookLogin.SetActive(!loadingData);

			if(loadingData)
			{
				inboxGrid.Init(DataSource);
				facebookService.facebookRequestService.updatedInbox.AddListener(OnInboxUpdated);
				// The listener is added before the request is made, so the count label gets the
				// result of this fetch.
				facebookService.facebookRequestService.FbAppRequests(true);
			}
		}

		private void OnInboxUpdated(int messageCount)
		{
			inboxIndicatorLabel.text = messageCount.ToString();
		}

		void SendButtonClicked() 
		{
            if (CurrentTab() == Tab.Inbox)
            {
                inboxGrid.Execute();
            }
            else
            {
                sendGrid.Execute();   
            }
		}

		/// <summary>
		/// Reads the first active toggle's name as a Tab value. Toggle names must be exactly "Send"
		/// or "Inbox", or Enum.Parse throws.
		/// </summary>
		private Tab CurrentTab()
		{
			return (Tab)Enum.Parse(typeof(Tab), tabsGroup.ActiveToggles().First().name);
		}

		void NavigationChanged(Toggle activeToggle)
		{
			ChangeContent((Tab)Enum.Parse(typeof(Tab), activeToggle.name));
		}

		/// <summary>
		/// Only the chosen tab's content is shown. The select-all panel appears only on Send, and
		/// the skin follows the inbox or the send grid's request type.
		/// </summary>
		void ChangeContent(Tab tab)
		{
            contentSend.SetActive(tab == Tab.Send);
            contentInbox.SetActive(tab == Tab.Inbox);
			selectAllPanel.SetActive(tab == Tab.Send);

			if(tab == Tab.Inbox)
			{
				inboxGrid.Active = true;
                SkinHelper.SetTypeInbox();
			}
			else
			{
                sendGrid.Active = true;
                SkinHelper.SetType(sendGrid.RequestType);
			}
		}

		/// <summary>
		/// Records that the inbox was closed and unhooks the inbox listener before the base
		/// teardown.
		/// </summary>
		protected override void OnDestroy()
		{
			trackingService.Track("ui_usage__inbox_closed");

			facebookService.facebookRequestService.updatedInbox.RemoveListener(OnInboxUpdated);
			sendButton.onClick.RemoveAllListeners();

			base.OnDestroy();
		}

		protected override void OnEnable()
		{
			// The handler is added on enable and removed on disable, so the back button closes
			// only an active selector.
			OnBackButtonSignal.AddListener(ClosePannel);

			base.OnEnable();
		}

		protected override void OnDisable()
		{
			OnBackButtonSignal.RemoveListener(ClosePannel);

			base.OnDisable();
		}

		void ClosePannel()
		{
			Alsanor.UnityFramework.SceneManager.Unload<MultiFriendSelectorUIRoot>();
		}
    }
}
