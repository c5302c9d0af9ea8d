/*
 * Runs Fyber rewarded videos and offer walls: gating who sees them, counting today's views and
 * paying rewards. Init runs after injection. It registers callbacks and starts Fyber only when the
 * feature is enabled. ShowVideoAd loads the player scene and requests a video, and
 * HandleAdAvailable starts it. The finish and error handlers return to the island after setting
 * NextPanelId and HasRewardPending, which VideoAdRewardTrigger reads to call GiveReward or open a
 * panel. GiveRewardRoutine records a timestamp in ad_transactions, which GetDailyVideoCount reads
 * to enforce the daily cap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using FyberPlugin;
using MinMVC;
using PearlsPeril.Backend;
using PearlsPeril.Config;
using PearlsPeril.Environment;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.HOScene;
using PearlsPeril.Island;
using PearlsPeril.Shared;
using PearlsPeril.Shop;
using PearlsPeril.Tracking;
using UnityEngine;
using Alsanor.Services.ErrorAnalytics;
using Alsanor.Coroutines;
using Alsanor.UnityFramework;
using SceneManager = Alsanor.UnityFramework.SceneManager;

namespace PearlsPeril.VideoAds
{
	public class FyberService : IVideoAdsService
	{
		public const string CLOSE_FINISHED = "CLOSE_FINISHED";
		const string CLOSE_ABORTED = "CLOSE_ABORTED";

		[Inject] public ResourceManager resourceManager;
		[Inject] public IGameStateService gameDataService;
		[Inject] public IConfigService configService;
		[Inject] public ISceneService sceneService;
		[Inject] public BackendService backendService;
		[Inject] public IPlayerPrefsService playerPrefsService;
		[Inject] public PaymentService paymentService;
		[Inject] public SessionService sessionService;
		[Inject] public TrackingService trackingService;
		[Inject] public IContext context;
		[Inject] public ExtraRewards extraRewards;
		[Inject] public EnvironmentModel environmentModel;

		/// <summary>
		/// All five conditions must hold; the last one is the daily cap.
		/// </summary>
		public bool ShouldSeeVideoAds =>
			IsEnabled &&
			ShowToNonBuyer &&
			gameDataService.data.video_ads &&
			sceneService.HasPlayedScene(Config.sceneToBePlayed) &&
			!HasSeenAllDailyVideos;

		/// <summary>
		/// For example, with maxVideos 3, three timestamps from today make this true.
		/// </summary>
		public bool HasSeenAllDailyVideos => GetDailyVideoCount() >= Config.maxVideos;

		public bool IsNewToAds
		{
			get { return !playerPrefsService.Data.videoAds.hasSeenAdsIntro; }
			set
			{
				// Stored inverted, so setting IsNewToAds to false records that the intro was seen.
				playerPrefsService.Save(data => { data.videoAds.hasSeenAdsIntro = !value; }, false);
			}
		}

		public bool HasRewardPending { get; private set; }
		public AdPanelId NextPanelId { get; set; }
		public Action<bool> OnShowVideoAds { get; set; }
		/// <summary>
		/// Non-buyers always qualify; buyers qualify only when the config allows it.
		/// </summary>
		public bool ShowToNonBuyer => !paymentService.IsBuyer || Config.showVideoAdsToBuyers;

		public void ShowVideoAd()
		{
			// The video request waits until the player scene has finished loading.
			SceneManager.LoadScene<VideoAdsPlayerRoot>(false, null, true).OnComplete += wooAfter =>
			{
				RewardedVideoRequester.Create()
					.NotifyUserOnCompletion(false)
					.Request();
			};
		}

		public void ShowOfferWall()
		{
			OfferWallRequester.Create().Request();
		}

		public bool IsEnabled => configService.Get<FeaturesConfig>().IsFeatureEnabled("video_ads");

		[PostInjection]
		public void Init()
		{
			if (IsEnabled)
			{
				var serviceConfig = Config.GetConfigForCurrentPlatformOrEmptyConfig(environmentModel.Config);
				AlsanorDebug.Log("Initializing Fyber with app id", serviceConfig.appId);

				SetupCallbacks();
				FyberLogger.EnableLogging(true);

				Fyber.With(serviceConfig.appId)
					.WithManualPrecaching()
					.WithUserId(playerPrefsService.Auth.userId)
					.WithSecurityToken(serviceConfig.securityToken)
					.Start();
			}
		}

		[Cleanup]
		public void Cleanup()
		{
			// Removes the same six handlers SetupCallbacks adds; if Init skipped them, removing a
			// handler that was never added has no effect.
			FyberCallback.AdAvailable -= HandleAdAvailable;
			FyberCallback.AdNotAvailable -= HandleAdNotAvailable;
			FyberCallback.RequestFail -= HandleRequestFail;
			FyberCallback.AdStarted -= HandleAdStarted;
			FyberCallback.AdFinished -= HandleAdFinished;
			FyberCallback.NativeError -= HandleNativeError;
		}

		void SetupCallbacks()
		{
			FyberCallback.AdAvailable += HandleAdAvailable;
			FyberCallback.AdNotAvailable += HandleAdNotAvailable;
			FyberCallback.RequestFail += HandleRequestFail;
			FyberCallback.AdStarted += HandleAdStarted;
			FyberCallback.AdFinished += HandleAdFinished;
			FyberCallback.NativeError += HandleNativeError;
		}

		/// <summary>
		/// Only CLOSE_FINISHED marks a reward as pending. CLOSE_ABORTED returns with no panel, and
		/// any other message returns with the HandleError panel.
		/// </summary>
		public void HandleAdFinished(AdResult result)
		{
			switch (result.Message)
			{
				case CLOSE_FINISHED:
					var parameters = new Dictionary<string, object>
					{
						[TrackingParameters.TYPE] = Config.adPartner,
					};
					trackingService.Track("ads__videoad_finished", parameters);
					HasRewardPending = true;
					ReturnToIsland(AdPanelId.None);
					break;
				case CLOSE_ABORTED:
					ReturnToIsland(AdPanelId.None);
					break;
				default:
					trackingService.Track("ads__videoad_finished_unexpected", null);
					Log.InfoBreadcrumb("FyberService.AdFinishedUnexpectedly");
					Log.Warning("FyberService.AdFinishedUnexpectedly",
						result.Message, null);
					AlsanorDebug.LogWarning("Video ads - FyberService - Ad finished unexpectedly:", result.Message);
					ReturnToIsland(AdPanelId.HandleError);
					break;
			}
		}

		void ReturnToIsland(AdPanelId panelId)
		{
			// NextPanelId is set before the scene loads, so the island side can read it.
			NextPanelId = panelId;
			SceneManager.LoadScene<DownloadStoryUIRoot>(false, null, true);
			SceneManager.LoadScene<IslandRoot>(true, null, true);
		}

		void HandleAdStarted(Ad obj)
		{
			sessionService.OverrideNecessaryRestart = true;
			
			var parameters = new Dictionary<string, object>
			{
				[TrackingParameters.TYPE] = Config.adPartner,
			};
			trackingService.Track("ads__videoad_started", parameters);
		}

		public void GiveReward()
		{
			WooroutineRunner.StartCoroutine(GiveRewardRoutine(), null);
		}

		IEnumerator GiveRewardRoutine()
		{
			// Cleared before the backend call.
			HasRewardPending = false;
			var now = PPTime.UtcNow.ToUnixTimeStamp();
			// Appending keeps the newest timestamp last, which the backward walk in
			// GetDailyVideoCount relies on.
			gameDataService.data.ad_transactions.Add(now);

			var probs = Config.probabilities;
			var reward = ExtraRewards.WeightedRandom(probs, null);
			// The weighted pick is resolved with fallbackCoins, and only the first resolved
			// resource is granted.
			var resources = extraRewards.ResolveRewards(new List<string> {reward}, Config.fallbackCoins);
			var resource = resources[0];
			// The resource is added locally before the backend replies.
			resourceManager.Add(new Price(new[] {resource}));

			var resourceConfig = configService.GetSecure<VideoAdsRewardsConfig>();
			var wooRewardUserResponse = backendService.VideoAdsRewardUser(resource.Name, resource.Amount, resourceConfig);
			yield return wooRewardUserResponse;

			// The backend's "available" flag feeds ShouldSeeVideoAds and the panel choice below.
			gameDataService.data.video_ads = wooRewardUserResponse.ReturnValue.available;

			var parameters = new Dictionary<string, object>
			{
				[TrackingParameters.TYPE] = Config.adPartner,
				["reward"] = resource.Name,
				[TrackingParameters.SUBTYPE] = resource.Amount
			};
			trackingService.Track("ads__watch_ad", parameters);

			// The final panel is shown when the daily cap is reached or the backend reports that
			// no more ads are available.
			var panelId = HasSeenAllDailyVideos || !gameDataService.data.video_ads
				? AdPanelId.VideoAdCompleteFinal
				: AdPanelId.VideoAdComplete;

			ShowPanel(panelId, resource);

			if (HasSeenAllDailyVideos)
			{
				OnShowVideoAds(false);
			}
		}

		/// <summary>
		/// Re-read from the config service on every access.
		/// </summary>
		VideoAdsRewardsConfig Config => configService.Get<VideoAdsRewardsConfig>();

		/// <summary>
		/// Walks from the newest entry and stops at the first one not on today's local date. For
		/// example, [yesterday, today, today] gives 2, while [today, yesterday] gives 0.
		/// </summary>
		int GetDailyVideoCount()
		{
			var transactions = gameDataService.data.ad_transactions;
			var count = 0;
			for (var i = transactions.Count - 1; i >= 0; --i)
			{
				var utcTime = DateTimeExtensions.FromUnixTimeStamp(transactions[i]);
				var localTime = utcTime.ToLocalTime();
				if (DateTimeExtensions.IsToday(localTime, false))
				{
					count++;
				}
				else
				{
					break;
				}
			}

			return count;
		}

		void HandleNativeError(string message)
		{
			trackingService.Track("ads__native_error", null);
			Log.InfoBreadcrumb("FyberService.OnNativeError");
			Log.Error("FyberService.OnNativeError", message, null);
			AlsanorDebug.LogWarning("Video ads - FyberService - Native error:", message);
			// Each error path, like a non-standard finish, returns to the island with the
			// HandleError panel.
			ReturnToIsland(AdPanelId.HandleError);
		}

		void HandleRequestFail(RequestError error)
		{
			trackingService.Track("ads__request_failure", null);
			Log.InfoBreadcrumb("FyberService.OnRequestFail");
			Log.Error("FyberService.OnRequestFail",
				error.Description, null);
			AlsanorDebug.LogWarning("Video ads - FyberService - Request failed with", error.Description);
			ReturnToIsland(AdPanelId.HandleError);
		}

		void HandleAdNotAvailable(AdFormat obj)
		{
			AlsanorDebug.LogWarning("Video ads - FyberService - ad NOT available");
			ReturnToIsland(AdPanelId.HandleError);
		}

		void HandleAdAvailable(Ad ad)
		{
			AlsanorDebug.Log("Video ads - FyberService - ad available", ad.PlacementId, ad.AdFormat);
			// Only rewarded videos and offer walls are started; other formats are only logged.
			switch (ad.AdFormat)
			{
				case AdFormat.REWARDED_VIDEO:
				case AdFormat.OFFER_WALL:
					StartAd(ad);
					break;
			}
		}

		void StartAd(Ad ad)
		{
			ad.Start();
		}

		void ShowPanel(AdPanelId panelId, Resource reward)
		{
			NextPanelId = panelId;
			// The reward is passed to the panel once VideoAdsUIRoot has initialized.
			SceneManager.LoadSceneAndAwaitInitialization<VideoAdsUIRoot>(true, true)
				.OnComplete += r => r.ReturnValue.ShowPanel(reward);
		}
	}
}
