/*
 * The popup shows a Facebook login panel when there is no Facebook user data, and otherwise shows
 * a Send tab and an Inbox tab. Go chooses between the two panels, subscribes to inbox updates and
 * requests app requests. Init selects the starting tab and prepares the send grid. Tab changes
 * coming from the toggles and from Init both go through ChangeContent, which shows one content
 * panel. The shared Send button then executes the grid of whichever panel is active.
 */
namespace PearlsPeril.MultiFriendSelector
{
	using System;
	using Alsanor.MinMVC;
	using PearlsPeril.HelpShift;
	using PearlsPeril.Shared;
	using TMPro;
	using UnityEngine;
	using UnityEngine.UI;

	public class NotificationsInboxPopupRoot : ABaseSceneRoot
	{
		// Member names match the tab toggles' GameObject names.
		public enum Tab
		{
			Send,
			Inbox,
		}

		[Inject] public FacebookService facebookService;
		[Inject] public IHelpshiftService helpshiftService;
		[Inject] public TrackingService trackingService;

		[SerializeField] private GameObject panelContent;
		[SerializeField] private GameObject panelFacebookLogin;
		[SerializeField] private GameObject contentSend;
		[SerializeField] private GameObject contentInbox;
		[SerializeField] private MFSFacebookSendGrid sendGrid;
		[SerializeField] private MFSInboxGrid inboxGrid;
		[SerializeField] private HelpshiftInboxView messagesView;
		[SerializeField] private MFSSkinHelper skinHelper;
		[SerializeField] private ToggleGroup tabsGroup;
		[SerializeField] private Toggle sendTab;
		[SerializeField] private Image sendTabIcon;
		[SerializeField] private Toggle inboxTab;
		[SerializeField] private Button sendButton;
		[SerializeField] private Button closeButton;
		[SerializeField] private TextMeshProUGUI inboxIndicatorLabel;

		public Button SendButton
		{
			get { return sendButton; }
		}

		protected override void Awake()
		{
			base.Awake();

			// Enum.Parse turns the toggle's GameObject name into a Tab, and it throws if the name
			// matches no member.
			tabsGroup.AddChangedListener(toggle => ChangeContent((Tab)Enum.Parse(typeof(Tab), toggle.name)));
			sendButton.onClick.AddListener(SendButtonClicked);
			closeButton.onClick.AddListener(CloseView);
			// The back button closes the view in the same way as the close button.
			onBackButtonSignal.AddListener(CloseView);
		}

		protected override void Go()
		{
			bool hasUserData = facebookService.HasUserData;
			panelContent.SetActive(hasUserData);
			panelFacebookLogin.SetActive(!hasUserData);

			// Inbox updates are subscribed and requested only when the content panel is shown, and
			// each update rewrites the count label.
			if (hasUserData)
			{
				facebookService.facebookRequestService.updatedInbox.AddListener(OnInboxUpdated);
				facebookService.facebookRequestService.FbAppRequests(true);
			}
		}

		// Opens on the inbox unless openInbox is false; the send grid is set up for the request
		// type either way.
		public void Init(FacebookRequestService.RequestType requestType, bool openInbox = true, string forcedPlayerId = null, string additionalData = null)
		{
			if (facebookService.HasUserData)
			{
				// The send grid is initialised only when Facebook user data exists.
				sendGrid.Init(requestType, forcedPlayerId, additionalData);
			}

			(openInbox ? inboxTab : sendTab).SetIsOnWithoutNotify(true);
			// SetIsOnWithoutNotify does not fire the toggle's change notification, so the content
			// switch has to be called here directly.
			ChangeContent(openInbox ? Tab.Inbox : Tab.Send);
		}

		public void SetOverrideSendTabIcon(Sprite sprite)
		{
			sendTabIcon.overrideSprite = sprite;
		}

		private void OnInboxUpdated(int messageCount)
		{
			inboxIndicatorLabel.text = messageCount.ToString();
		}

		private void SendButtonClicked()
		{
			// The active content panel decides which grid the Send button executes.
			if (contentInbox.activeSelf)
			{
				inboxGrid.Execute();
			}
			else
			{
				sendGrid.Execute();
			}
		}

		private void ChangeContent(Tab tab)
		{
			contentSend.SetActive(tab == Tab.Send);
			contentInbox.SetActive(tab == Tab.Inbox);

			if (tab == Tab.Inbox)
			{
				// This runs every time the inbox tab is shown, so each switch to the inbox is
				// tracked once.
				trackingService.Track("ui_usage__show_inbox_mfs");
				inboxGrid.Active = true;
				messagesView.ShowInbox(helpshiftService.GetInboxMessages());
				skinHelper.SetTypeInbox();
			}
			else
			{
				sendGrid.Active = true;
				// The skin follows the send grid's request type.
				skinHelper.SetType(sendGrid.RequestType);
			}
		}

		protected override void OnDestroy()
		{
			trackingService.Track("ui_usage__inbox_closed");
			// The inbox listener is removed before base teardown, so no update reaches this view
			// after it is destroyed.
			facebookService.facebookRequestService.updatedInbox.RemoveListener(OnInboxUpdated);

			base.OnDestroy();
		}
	}
}
