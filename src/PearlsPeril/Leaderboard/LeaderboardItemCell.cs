/*
 * A reusable table cell for one leaderboard entry, with two layouts. FBButton entries show only
 * the invite panel, and every other type shows name, score and rank. Init fills the text and
 * background when the cell is bound to an entry. NotifyBecameVisible then sets the picture and
 * medal and toggles the send-energy button. Only Friend entries get that button. Dependencies are
 * injected from the shared context in Awake, before Init can use localizationService.
 */
using Alsanor.UguiExtensions.SpriteLibrary;

using PearlsPeril.Shared;
using Alsanor.Services;
using Alsanor.Services.ErrorAnalytics;
using Alsanor.UnityFramework;
using Alsanor.MinMVC;

using UnityEngine;
using UnityEngine.UI;
using PearlsPeril.Localization;
using PearlsPeril.SceneBrowser;
using PearlsPeril.HOScene;
using PearlsPeril.Tracking;

namespace PearlsPeril.Leaderboard
{
	using TMPro;
	using Alsanor.UI;

	public class LeaderboardItemCell : ATableViewDataCell, ILeaderboardItemCell
	{
		[Inject]
		public HOLeaderboardService leaderboardService;

		[Inject]
		public ISceneManager sceneManager;

		[Inject]
		public ILocalizationService localizationService;

		public FacebookUserPicture picture;

		public Text friendName;

		public TextMeshProUGUI friendScore;

		public TextMeshProUGUI leaderboardPosition;

		public Image background;

		public GameObject fbPanel;

		public GameObject friendPanel;

		public Button sendEnergyBtn;

		public Image medal;

		public ASpriteLibrary medalsLibrary;

		public SpriteLibrary fakeFriendsLibrary;

		protected LeaderboardEntry entry;

		protected readonly string[] medalNames = new string[]
		{
            // Index 0 should never be referenced by an actual leaderboard entry, jus for initializtion purposes
            "default",
            "gold",
            "silver",
            "bronze"
		};

		private SendEnergyButton sendEnergy;

		protected virtual void Awake()
		{
			ContextBehaviour.Context.Inject(this);
		}

		/// <summary>
		/// The send-energy component is fetched on every Init, and its tracking source is chosen
		/// from whichever root scene is open; odd rows get a transparent background.
		/// </summary>
		public void Init(LeaderboardEntry newEntry, bool odd = false)
		{
			if (sendEnergyBtn != null)
			{
				sendEnergy = sendEnergyBtn.GetComponent<SendEnergyButton>();
				sendEnergy.RequestTrackingSource = FindTrackingSource();
			}
			entry = newEntry;
			bool isFBButton = (entry.type == LeaderboardEntry.Type.FBButton);

			fbPanel.SetActive(isFBButton);
			friendPanel.SetActive(!isFBButton);
			if (!isFBButton)
			{
				this.friendScore.text = localizationService.FormatNumber(entry.highscore);
				if (entry.user.first_name == null)
				{
					ErrorAnalytics.Log.Warning("StringIsNull", "Leaderboard friend name is null.");
				}
				this.friendName.text = entry.user.first_name.FirstCharToUpper();
                this.leaderboardPosition.text = localizationService.FormatNumber((int)entry.index);
			}
			this.background.SetAlpha((!odd) ? 1 : 0);
		}

		/// <summary>
		/// e.g. position 2 picks "silver"; 0 or anything above 3 hides the medal.
		/// </summary>
		protected virtual void ApplyMedal(uint position)
		{
			bool isMedalPosition = (position >= 1u) && (position <= 3u);
            if (isMedalPosition)
            {
                this.medal.SetSprite(medalsLibrary.FindSprite(medalNames[position]));
            }
            this.medal.gameObject.SetActive(isMedalPosition);
		}

		public void NotifyBecameVisible()
		{
			bool enableSendButton = false;
			if (entry.type == LeaderboardEntry.Type.Friend)
			{
				enableSendButton = true;
				this.LoadUserPicture();
			}
			else if (entry.type == LeaderboardEntry.Type.User)
			{
				// A user without a picture gets the fixed "you" sprite from the fake-friend
				// library.
				if ((entry.user.picture == null))
				{
					SetUserPicture("friendsbar-fake-friend-you");
				}
				else
				{
					LoadUserPicture();
				}
			}
			else if (entry.type == LeaderboardEntry.Type.Fake)
			{
				// e.g. fakePictureName "x" loads friendsbar-fake-friend-x.
				var imageName = $"friendsbar-fake-friend-{entry.fakePictureName}";
				SetUserPicture(imageName);
			}

			EnableSendButton(enableSendButton);
			ApplyMedal(entry.index);
		}

		private void LoadUserPicture()
		{
			picture.LoadUserImage(entry.user.id);
		}

		private void SetUserPicture(string imageName)
		{
			var fakeSprite = fakeFriendsLibrary[imageName];
			picture.SetSprite(fakeSprite);
		}

		public string GetReuseIdentifier()
		{
			return reusableId;
		}

		/// <summary>
		/// The receiver id is set only when enabling, the case Friend entries reach.
		/// </summary>
		protected virtual void EnableSendButton(bool enableButton)
		{
			// Display this based on whether send energy is allowed or not.
			if (sendEnergyBtn == null)
			{
				return;
			}
			if (enableButton) {
				sendEnergy.ReceiverId = entry.user.id;
			}
            sendEnergyBtn.gameObject.SetActive(enableButton);
		}

		/// <summary>
		/// The scene browser is checked before the highscore UI; if neither is open the source is
		/// unknown.
		/// </summary>
		private TrackingSource FindTrackingSource()
		{
			if (sceneManager.Get<SceneBrowserRoot>() != null)
			{
				return TrackingSource.REQUEST_SEND_ENERGY_FROM_SCENE_BROWSER;
			}

			if (sceneManager.Get<HOSceneScoreUIRoot>() != null)
			{
				return TrackingSource.REQUEST_SEND_ENERGY_FROM_HIGHSCORE;
			}

			return TrackingSource.FROM_UNKOWN;
		}
	}
}
