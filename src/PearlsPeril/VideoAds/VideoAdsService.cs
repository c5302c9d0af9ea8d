/*
 * Shows one rewarded Fyber video at a time and reports its outcome. Init registers the Fyber
 * callbacks, reads the ad config for the platform, picks the phone or tablet app id and token by
 * device size, and starts the SDK with manual precaching and the player's user id. ShowVideoAd
 * sets the busy flag, queues the caller's handler for a single dispatch, opens the loader scene
 * and requests a rewarded video. When Fyber reports an ad available, a coroutine swaps the loader
 * scene for the player scene and starts the ad. Every terminal callback ends in VideoAdDidFinish,
 * which unloads both scenes, clears the busy flag and dispatches the result.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PearlsPeril.Config;
using PearlsPeril.Environment;
using PearlsPeril.GameState;
using PearlsPeril.Island;
using PearlsPeril.Shared;
using static PearlsPeril.Shared.PPAdapters;
using PearlsPeril.Tracking;
using Alsanor.MinMVC;
using Alsanor.Coroutines;
using Alsanor.Services.ErrorAnalytics;
using Alsanor.Signals;
using Alsanor.UnityFramework;
using Ad = FyberPlugin.Ad;
using AdFormat = FyberPlugin.AdFormat;
using AdResult = FyberPlugin.AdResult;
using Fyber = FyberPlugin.Fyber;
using FyberCallback = FyberPlugin.FyberCallback;
using FyberLogger = FyberPlugin.FyberLogger;
using RequestError = FyberPlugin.RequestError;
using IVideoAdsService = PearlsPeril.VideoAds.IVideoAdsService;
using ILog = PearlsPeril.Logging.ILog;
using RewardedVideoRequester = FyberPlugin.RewardedVideoRequester;
using ErrorLog = Alsanor.Services.ErrorAnalytics.Log;

namespace PearlsPeril.VideoAds
{
	public class VideoAdsService : IVideoAdsService
	{
		[Inject]
		public IConfigService configService;

		[Inject]
		public IEnvironment environmentModel;

		[Inject]
		public IPlayerPrefsService playerPrefsService;

		[Inject]
		public TrackingService trackingService;

		[Inject]
		public IAdjustService adjustService;

		[Inject]
		public SessionService sessionService;

		[Inject]
        public IWooroutineRunner wooroutineRunner;

		[Inject]
		public ISceneManager sceneManager;

		[Inject]
        public ILog log;

		/// <summary>
		/// The config is fetched from the config service on each access rather than cached.
		/// </summary>
		private VideoAdsProviderConfig Config {
			get {
				return configService.Get<VideoAdsProviderConfig> ();
			}
		}

		public string VideoAdPartner { get; private set; }

		public const string DAILY_VIDEOS = "daily_videos";
		public const string TOURNAMENT = "tournament";

		private const string CLOSE_FINISHED = "CLOSE_FINISHED";
		private const string CLOSE_ABORTED = "CLOSE_ABORTED";

		private TrackingSource videoAdSource;

		private readonly PPSignal<VideoAdResult> videoAdDidFinish = new PPSignal<VideoAdResult> ();

		/// <summary>
		/// Blocks overlapping requests; the flag is set from the moment of the request until
		/// VideoAdDidFinish runs.
		/// </summary>
		private bool hasRequestedOrIsShowingVideoAd = false;

		public void RegisterCallbacks()
		{
			FyberCallback.AdAvailable += HandleAdAvailable;
            FyberCallback.AdNotAvailable += HandleAdNotAvailable;
            FyberCallback.RequestFail += HandleRequestFail;
            FyberCallback.NativeError += HandleNativeError;
            FyberCallback.AdStarted += HandleAdStarted;
            FyberCallback.AdFinished += HandleAdFinished;
            ErrorLog.InfoBreadcrumb("VideoAdsService.RegisterCallbacks");
		}

		[Cleanup]
		public void UnregisterCallbacks()
		{
			FyberCallback.AdAvailable -= HandleAdAvailable;
            FyberCallback.AdNotAvailable -= HandleAdNotAvailable;
            FyberCallback.RequestFail -= HandleRequestFail;
            FyberCallback.NativeError -= HandleNativeError;
            FyberCallback.AdStarted -= HandleAdStarted;
            FyberCallback.AdFinished -= HandleAdFinished;
            ErrorLog.InfoBreadcrumb("VideoAdsService.UnregisterCallbacks");
		}

		public void Init ()
		{
			RegisterCallbacks ();
			var config = Config.GetConfigForCurrentPlatformOrEmptyConfig (environmentModel.Config);
			VideoAdPartner = config.adPartner;
            // The same IsLargeDevice test picks both values, so the app id and the token always
            // come from the same device set.
            string appId = !Device.IsLargeDevice () ? config.appIdPhone : config.appIdTablet;
            string token = !Device.IsLargeDevice () ? config.securityTokenPhone : config.securityTokenTablet;
            ErrorLog.InfoBreadcrumb ("Initializing Fyber with app id " + appId);
            log.Info ("Initializing Fyber with app id ", appId);
            FyberLogger.EnableLogging (true);
            Fyber.With (appId).WithManualPrecaching ().WithUserId (playerPrefsService.Auth.userId).WithSecurityToken (token).Start ();
		}

		public bool IsProviderAvailable {
			get { return true; }
		}

		public void ShowVideoAd(TrackingSource source, Action<VideoAdResult>videoAdFinishHandler)
		{
            // A second call while busy is logged and dropped, and its handler is never registered
            // or called.
            if (hasRequestedOrIsShowingVideoAd) {
                ErrorLog.Error ("Called VideoAdsService.ShowVideoAd but an ad has already been requested", source.ToString ());
                return;    
            }
            hasRequestedOrIsShowingVideoAd = true;
            videoAdSource = source;
            trackingService.TrackAd ("ads__videoad_requested", videoAdSource);
            if (videoAdFinishHandler != null) {
                // AddListenerOnce means the handler receives only the next result; a null handler
                // still lets the request go ahead.
                videoAdDidFinish.AddListenerOnce (videoAdFinishHandler);
            }
			sceneManager.LoadScene<LoaderVideoAdRoot> (true);
			RewardedVideoRequester.Create ().NotifyUserOnCompletion (false).Request ();
		}

		private void HandleAdAvailable (Ad ad)
		{
            log.Info ("Video ads - FyberService - ad available", ad.PlacementId, ad.AdFormat);
			// Only rewarded video ads are started; ads of any other format are just logged.
			if (ad.AdFormat == AdFormat.REWARDED_VIDEO) {
				wooroutineRunner.StartCoroutine (StartVideoAd (ad));
			}
		}

		private IEnumerator StartVideoAd (Ad ad)
		{
            // Waits for the loader scene to finish loading, then loads the player scene before
            // unloading the loader, so a scene is on screen throughout; the restart override is
            // set just before the ad starts.
            yield return sceneManager.Await<LoaderVideoAdRoot>();
			yield return sceneManager.LoadScene<VideoAdsPlayerRoot> (true);
			yield return sceneManager.Unload<LoaderVideoAdRoot> ();
			sessionService.OverrideNecessaryRestart = true;
			ad.Start ();
		}

		void HandleAdStarted (Ad obj)
		{
			var attributes = new Dictionary<string, object> {
				{ TrackingParameters.TYPE, VideoAdPartner }
			};
			trackingService.TrackAd ("ads__videoad_started", videoAdSource, attributes);
		}

		private void HandleAdFinished (AdResult result)
		{
			// The Fyber result message decides the outcome: CLOSE_FINISHED is a success that is
			// tracked and reported to Adjust as a watched video, CLOSE_ABORTED is an untracked
			// cancel, and any other message is logged as unexpected and reported as Error.
			switch (result.Message) {
				case CLOSE_FINISHED:
					var attributes = new Dictionary<string, object> {
					{ TrackingParameters.TYPE, VideoAdPartner }
				};
					trackingService.TrackAd ("ads__videoad_finished", videoAdSource, attributes);
					adjustService.Track (adjustService.AdjustAppConfig.watchedVideo);
					VideoAdDidFinish (VideoAdResult.Success);
					break;
                case CLOSE_ABORTED:
                    VideoAdDidFinish (VideoAdResult.Cancelled);
                    break;
                default:
                    trackingService.TrackAd ("ads__videoad_finished_unexpected", videoAdSource);
                    ErrorLog.InfoBreadcrumb ("FyberService.AdFinishedUnexpectedly");
                    ErrorLog.Warning ("FyberService.AdFinishedUnexpectedly", result.Message);
                    log.Warn ("Video ads - FyberService - Ad finished unexpectedly:", result.Message);
                    VideoAdDidFinish (VideoAdResult.Error);
                    break;
			}
		}

		/// <summary>
		/// Reports Unavailable whatever the ad format is.
		/// </summary>
		private void HandleAdNotAvailable (AdFormat obj)
		{
			trackingService.TrackAd ("ads__videoad_unavailable", videoAdSource);
            log.Warn ("Video ads - FyberService - ad NOT available");
			VideoAdDidFinish (VideoAdResult.Unavailable);
		}

		private void HandleRequestFail (RequestError error)
		{
			trackingService.TrackAd ("ads__request_failure", videoAdSource);
            ErrorLog.InfoBreadcrumb ("FyberService.OnRequestFail");
            ErrorLog.Error ("FyberService.OnRequestFail", error.Description);
            log.Warn ("Video ads - FyberService - Request failed with", error.Description);
			VideoAdDidFinish (VideoAdResult.Error);
		}

		private void HandleNativeError (string message)
		{
			// Uses Track rather than TrackAd, so no ad source is attached to native errors.
			trackingService.Track ("ads__native_error");
            ErrorLog.InfoBreadcrumb ("FyberService.OnNativeError");
			ErrorLog.Error ("FyberService.OnNativeError", message);
            log.Warn ("Video ads - FyberService - Native error:", message);
			VideoAdDidFinish (VideoAdResult.Error);
		}

		private void VideoAdDidFinish (VideoAdResult result)
		{
			// The unload coroutines are started and the flag is cleared before dispatch, so a
			// listener can call ShowVideoAd again from inside its handler.
			DestroyVideoAdsPlayer ();
			hasRequestedOrIsShowingVideoAd = false;
			videoAdDidFinish.Dispatch (result);
		}

		private void DestroyVideoAdsPlayer ()
		{
			wooroutineRunner.StartCoroutine (UnloadLoaderRoutine ());
			wooroutineRunner.StartCoroutine (UnloadPlayerRoutine ());
		}

		private IEnumerator UnloadLoaderRoutine ()
		{
			// A scene that is still loading is awaited first, so the unload is not issued
			// mid-load; otherwise it is unloaded at once.
			if (sceneManager.IsLoading<LoaderVideoAdRoot> ()) {
				yield return sceneManager.Await<LoaderVideoAdRoot> ();    
			}
			sceneManager.Unload<LoaderVideoAdRoot> ();
		}

		private IEnumerator UnloadPlayerRoutine ()
		{
			if (sceneManager.IsLoading<VideoAdsPlayerRoot> ()) {
				yield return sceneManager.Await<VideoAdsPlayerRoot> ();
			}
			sceneManager.Unload<VideoAdsPlayerRoot> ();
		}
	}
}
