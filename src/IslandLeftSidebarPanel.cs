/*
 * Drives four sidebar buttons on the island screen: missions, daily video ads, progression reset
 * and the EllaRix interstitial. Awake fills the injected services and hides all four buttons, so
 * none is shown until Init decides its visibility from game, scene and player-prefs state. The
 * missions, ads and EllaRix buttons then follow service signals and events, while the reset button
 * keeps whatever state Init gave it. OnDestroy detaches those handlers and marks the interstitial
 * as not clickable.
 */
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Island;
using PearlsPeril.Island.IsoItems;
using PearlsPeril.Shared;
using PearlsPeril.VideoAds;
using PearlsPeril.EllaRix;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;

public class IslandLeftSidebarPanel : ContextBehaviour
{
	public Button resetProgressionButton;
	public Button missionsButton;
	public Button videoAdsButton;
	public Button ellaRixButton;

	[Inject] public IGameStateService gameDataService;
	[Inject] public IPlayerPrefsService playerPrefsService;
	[Inject] public ISceneService sceneService;
	[Inject] public ISceneManager sceneManager;
	[Inject] public MissionService missionService;
	[Inject] public TrackingService trackingService;
	[Inject] public DailyVideoAdsService dailyVideoAdsService;
	[Inject] public IEllaRixInterstitialService ellaRixInterstitialService;

	void Awake()
	{
		// Injection must happen here, before Init or any handler reads the [Inject] fields.
		Context.Inject(this);
		resetProgressionButton.gameObject.SetActive(false);
		missionsButton.gameObject.SetActive(false);
		videoAdsButton.gameObject.SetActive(false);
		ellaRixButton.gameObject.SetActive(false);
	}

	public void Init()
	{
		InitMissionsButton();
		InitVideoAdsButton();
		InitResetProgressionButton();
		InitEllaRixButton();
	}

	private void InitMissionsButton()
	{
		// Any one condition is enough: a previous progression reset, a last unlocked chapter of 5
		// or more, or missions still left; at chapter 4 with no reset and no missions left, the
		// button stays hidden.
		bool showButton = gameDataService.GameData.HasResetProgression || sceneService.LastUnlockedChapterNumber >= 5 || missionService.HasMoreMissions;
		missionsButton.gameObject.SetActive(showButton);

		if (showButton)
		{
			missionsButton.onClick.AddListener(DisplayMissionPopup);
			missionsButton.GetComponent<MissionsButton>().Init(missionService);
			// HandleMissionClaimed hides the button again once a claim leaves no more missions.
			missionService.missionClaimed.AddListener(HandleMissionClaimed);
		}
	}

	private void HandleMissionClaimed(Mission oldMission, Mission newMission) // If all missions are finished kill the button and remove the delegate
	{
		if (!missionService.HasMoreMissions)
		{
			missionsButton.gameObject.SetActive(false);
			missionService.missionClaimed.RemoveListener(HandleMissionClaimed);
		}
	}

	private void InitVideoAdsButton()
	{
		// Both availability changes and video playback drive visibility; the trailing
		// UpdateVideoAdsButton call sets the starting state instead of waiting for the first
		// signal.
		dailyVideoAdsService.VideoAdsAvailabilityDidChange.AddListener(UpdateVideoAdsButton);
		dailyVideoAdsService.VideoIsPlaying.AddListener(AdVideoActivityDidChange);
		videoAdsButton.onClick.AddListener(HandleVideoAdsButton);
		UpdateVideoAdsButton();
	}

	private void InitResetProgressionButton()
	{
		// Requires both a finished last chapter and the reset popup having been seen; the state is
		// fixed here and not updated later.
		bool showButton = sceneService.HasFinishedLastChapter && playerPrefsService.Data.playerData.resetPopupSeen;
		resetProgressionButton.gameObject.SetActive(showButton);

		if (showButton)
		{
			resetProgressionButton.onClick.AddListener(ResetProgressionClicked);
		}
	}

	private void InitEllaRixButton()
	{
		// There is no initial update, so the button stays hidden from Awake until the service
		// raises OnClickableStateChange.
		ellaRixInterstitialService.OnClickableStateChange += UpdateEllaRixButton;
	}

	private void UpdateEllaRixButton(bool isClickable)
	{
		// A destroyed Unity object compares as false, so this returns early if the event arrives
		// after the panel is gone.
		if(!this)
		{
			return;
		}

		ellaRixButton.gameObject.SetActive(isClickable);
		// The click listener is attached while the button is clickable and detached when it is
		// not.
		if(isClickable)
		{
			trackingService.Track("ui_usage__EventHasEllaRixButton");

			ellaRixButton.onClick.AddListener(OnEllaRixClicked);
		}
		else
		{
			ellaRixButton.onClick.RemoveListener(OnEllaRixClicked);
		}
	}

	private void UpdateVideoAdsButton()
	{
		videoAdsButton.gameObject.SetActive(dailyVideoAdsService.ShouldSeeDailyAds);
	}

	/// <summary>
	/// The button is hidden while a video plays; when playback stops, visibility goes back to
	/// ShouldSeeDailyAds.
	/// </summary>
	private void AdVideoActivityDidChange(bool isPlaying)
	{
		if (isPlaying)
		{
			videoAdsButton.gameObject.SetActive(false);
		}
		else
		{
			videoAdsButton.gameObject.SetActive(dailyVideoAdsService.ShouldSeeDailyAds);
		}
	}

	private void HandleVideoAdsButton()
	{
		trackingService.Track("ui_usage__iso_open_ads");
		// The new-to-ads flag is cleared before the panel opens.
		dailyVideoAdsService.IsNewToAds = false;
		dailyVideoAdsService.ShowDailyVideoAdsPanel();
	}

	private void DisplayMissionPopup()
	{
		// Clears any selected iso item before the missions scene loads over the island.
		Context.Get<DeselectCurrentSelectedIsoItem>().Execute();

		trackingService.Track("ui_usage__open_missions");
		// Show runs in OnComplete, only after the missions scene has finished initializing.
		sceneManager.LoadSceneAndAwaitInitialization<MissionsUIRoot>(true).OnComplete += r => r.ReturnValue.Show();
	}

	private void ResetProgressionClicked()
	{
		trackingService.Track("ui_usage__iso_open_reset");
		sceneManager.LoadScene<ResetUIRoot>();
	}

	private void OnEllaRixClicked()
	{
		ellaRixInterstitialService.ShowInterstitial();
		// Set to not clickable straight away, which hides the button through
		// UpdateEllaRixButton.
		ellaRixInterstitialService.IsClickable = false;
		// Subscribes for one return only; OnEllaRixClosed unsubscribes itself and lifts the
		// interaction block.
		ellaRixInterstitialService.OnReturnControl += OnEllaRixClosed;
		// Island input stays blocked until OnEllaRixClosed runs on the interstitial's return.
		sceneManager.Get<IslandUIRoot>().islandUIView.BlockInteraction(true);
	}

	private void OnEllaRixClosed()
	{
		ellaRixInterstitialService.OnReturnControl -= OnEllaRixClosed;

		sceneManager.Get<IslandUIRoot>().islandUIView.UnblockInteraction();
	}

	private void OnDestroy()
	{
		// Each service is null-checked in case the object is destroyed before injection filled its
		// fields.
		if (dailyVideoAdsService != null)
		{
			dailyVideoAdsService.VideoAdsAvailabilityDidChange.RemoveListener(UpdateVideoAdsButton);
			dailyVideoAdsService.VideoIsPlaying.RemoveListener(AdVideoActivityDidChange);
		}

		if (missionService != null)
		{
			missionService.missionClaimed.RemoveListener(HandleMissionClaimed);
		}

		if(ellaRixInterstitialService != null)
		{
			ellaRixInterstitialService.OnClickableStateChange -= UpdateEllaRixButton;
			ellaRixInterstitialService.IsClickable = false;
		}
	}
}
