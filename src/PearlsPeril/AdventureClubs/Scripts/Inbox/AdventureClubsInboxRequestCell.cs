/*
 * Fills one inbox table cell from an AdventureClubRequest: a headline, a localized description, an
 * optional status icon, and either the club crest or the sender's profile picture. The accept and
 * decline buttons forward the request through signals supplied by the caller. Initialize first
 * drops the previous button listeners, so calling it again with another request does not stack
 * them. The crest and picture views are each created on first use and afterwards only shown or
 * hidden.
 */
using PearlsPeril.AdventureClubs.Components;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Shared.Scripts.DataStructures;
using UnityEngine.Events;
using Alsanor.Signals;

namespace PearlsPeril.AdventureClubs.Scripts.Inbox
{
	public class AdventureClubsInboxRequestCell : Alsanor.UI.ATableViewDataCell
	{
		[Inject] public ILocalizationService localizationService;

		[SerializeField] private Image statusIconContainer;
		[SerializeField] private RectTransform iconContainer;
		[SerializeField] private Text headlineLabel;
		[SerializeField] private Text descriptionLabel;

		[SerializeField] private Sprite statusLocked;
		[SerializeField] private Sprite statusApproved;
		[SerializeField] private Sprite statusRejected;

		[SerializeField] private Button acceptButton;
		[SerializeField] private Button declineButton;

		[SerializeField] private GameObject crestPrefab;
		[SerializeField] private AdventureClubsMemberItemPictureView senderPicturePrefab;

		/// <summary>
		/// Created on first use by ShowUserProfilePicture and reused after that; ShowCrest and
		/// ShowUserProfilePicture keep at most one of this and crestView active.
		/// </summary>
		private AdventureClubsMemberItemPictureView memberProfilePicture;
		private AdventureClubsCrestView crestView;

		/// <summary>
		/// Holds the accept and decline listeners for the current request; it is cleared on each
		/// Initialize and on destroy.
		/// </summary>
		private readonly DisposableList subscribers = new DisposableList();

		void Awake()
		{
			Context.Inject(this);
		}

		void OnDestroy()
		{
			ClearObservers();
		}

		private void ClearObservers()
		{
			subscribers.Dispose();
		}

		public void Initialize(AdventureClubRequest request, FBUser senderSocialInfo, PPSignal<AdventureClubRequest> acceptRequestSignal, PPSignal<AdventureClubRequest> rejectRequestSignal)
		{
			// Without this, a repeated Initialize would leave the previous request's listeners on
			// the buttons, and one click would dispatch several requests.
			ClearObservers();
			UnityAction acceptButtonListener = () =>
				{
					// The lambda captures request, so the signal carries the request this cell was
					// last set up with.
					acceptRequestSignal.Dispatch(request);
				};
			subscribers.Add(acceptButton.onClick.AddDisposableListener(acceptButtonListener));
			UnityAction declineButtonListener = () =>
				{
					rejectRequestSignal.Dispatch(request);
				};
			subscribers.Add(declineButton.onClick.AddDisposableListener(declineButtonListener));

			AdventureClubRequestType requestType = request.RequestType;
			Sprite statusSprite = null;
			string title = string.Empty;
			string description = string.Empty;

			// Only INVITE_REQUEST and JOIN_REQUEST show the buttons; all other types are
			// display-only.
			bool showActionButtons = requestType == AdventureClubRequestType.INVITE_REQUEST
				|| requestType == AdventureClubRequestType.JOIN_REQUEST;
			acceptButton.gameObject.SetActive(showActionButtons);
			declineButton.gameObject.SetActive(showActionButtons);

			// Switches on the int value so it can match the Enum constants. A type without a case
			// leaves the title and description empty, shows no status icon, and changes neither
			// icon view.
			switch ((int)requestType)
			{
				// The crest appears for INVITE_REQUEST, INVITE_FAILURE, JOIN_ACCEPT, JOIN_REJECT
				// and DISOWN; the other four types show the sender's picture.
				case AdventureClubRequestType.Enum.INVITE_REQUEST:
					title = request.club_name;
					description = localizationService.GetText("inbox.family.request.message.family_invite_name",
						new LocaParam("name", senderSocialInfo.name),
						new LocaParam("family_name", request.club_name)
					);

					ShowCrest(request.crest_id);
					break;
				// Accept types get the approved icon, failure and reject types the rejected icon,
				// DISOWN the locked icon, and the two request types none.
				case AdventureClubRequestType.Enum.INVITE_ACCEPT:
					title = localizationService.GetText("inbox.family.request.headline.family_invite_accept");
					description = localizationService.GetText("inbox.family.request.message.family_invite_accept",
						new LocaParam("first_name", senderSocialInfo.first_name)
					);

					statusSprite = statusApproved;

					ShowUserProfilePicture(senderSocialInfo);
					break;
				case AdventureClubRequestType.Enum.INVITE_FAILURE:
					title = request.club_name;
					description = localizationService.GetText("inbox.family.request.message.family_invite_failure",
						new LocaParam("family_name", request.club_name)
					);

					statusSprite = statusRejected;

					ShowCrest(request.crest_id);
					break;
				case AdventureClubRequestType.Enum.INVITE_REJECT:
					title = senderSocialInfo.name;
					description = localizationService.GetText("inbox.family.request.message.family_invite_reject",
						new LocaParam("first_name", senderSocialInfo.first_name)
					);

					statusSprite = statusRejected;

					ShowUserProfilePicture(senderSocialInfo);
					break;
				case AdventureClubRequestType.Enum.JOIN_REQUEST:
					title = senderSocialInfo.name;
					description = localizationService.GetText("inbox.family.request.message.family_join");

					ShowUserProfilePicture(senderSocialInfo);
					break;
				case AdventureClubRequestType.Enum.JOIN_ACCEPT:
					title = localizationService.GetText("inbox.family.request.headline.family_join_accept");
					description = localizationService.GetText("inbox.family.request.message.family_join_accept",
						new LocaParam("family_name", request.club_name)
					);

					statusSprite = statusApproved;

					ShowCrest(request.crest_id);
					break;
				case AdventureClubRequestType.Enum.JOIN_FAILURE:
					title = senderSocialInfo.name;
					description = localizationService.GetText("inbox.family.request.message.family_join_failure",
						new LocaParam("first_name", senderSocialInfo.first_name)
					);

					statusSprite = statusRejected;

					ShowUserProfilePicture(senderSocialInfo);
					break;
				case AdventureClubRequestType.Enum.JOIN_REJECT:
					title = request.club_name;
					description = localizationService.GetText("inbox.family.request.message.family_join_reject",
						new LocaParam("family_name", request.club_name)
					);

					statusSprite = statusRejected;

					ShowCrest(request.crest_id);
					break;
				case AdventureClubRequestType.Enum.DISOWN:
					title = request.club_name;
					description = localizationService.GetText("inbox.family.request.message.family_disown",
						new LocaParam("family_name", request.club_name)
					);

					statusSprite = statusLocked;

					ShowCrest(request.crest_id);
					break;
				default:
					break;
			}

			headlineLabel.text = title;
			descriptionLabel.text = description;
			// A null sprite hides the icon, so a status from a previous request is not left
			// showing.
			statusIconContainer.gameObject.SetActive(statusSprite != null);

			if (statusSprite != null)
			{
				statusIconContainer.SetSprite(statusSprite);
			}
		}

		/// <summary>
		/// Hides the picture view first so only the crest shows in iconContainer. The crest view is
		/// taken from crestPrefab's AdventureClubsCrestView component and built only once.
		/// </summary>
		private void ShowCrest(string crestId)
		{
			if (memberProfilePicture != null)
			{
				memberProfilePicture.gameObject.SetActive(false);
			}

			if (crestView == null)
			{
				var crestViewObject = Instantiate(crestPrefab);
				crestView = crestViewObject.GetComponent<AdventureClubsCrestView>();
				// With worldPositionStays set to false, the object takes its placement from
				// iconContainer instead of keeping its world position.
				crestViewObject.transform.SetParent(iconContainer, false);
			}

			crestView.SetCrest(crestId);
			crestView.gameObject.SetActive(true);
		}

		/// <summary>
		/// Mirrors ShowCrest: it hides the crest, creates the picture view once from
		/// senderPicturePrefab, then re-initializes it with the sender on every call.
		/// </summary>
		private void ShowUserProfilePicture(FBUser fbUser)
		{
			if (crestView != null)
			{
				crestView.gameObject.SetActive(false);
			}

			if (memberProfilePicture == null)
			{
				memberProfilePicture = Instantiate(senderPicturePrefab);
				memberProfilePicture.transform.SetParent(iconContainer, false);
			}

			memberProfilePicture.Initialize(fbUser);
			memberProfilePicture.gameObject.SetActive(true);
		}
	}
}
