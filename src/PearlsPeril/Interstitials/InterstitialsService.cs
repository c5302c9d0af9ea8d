/*
 * Decides when an interstitial ad may be shown and drives the MoPub ad unit for it. Init must run
 * first. It stores the last purchase time and picks the platform config. It resets the shown count
 * if more than a day passed since the last ad. Then it registers the ad unit and event handlers
 * and requests the first ad. The handlers keep isLoaded in step with the unit: a load sets it, and
 * a failure or a show clears it. A show also records the time and count in player prefs and
 * requests the next ad. ShouldShowInterstitials requires all six policy checks to pass.
 */
using System;
using PearlsPeril.Config;
using PearlsPeril.Environment;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using static PearlsPeril.Shared.PPAdapters;
using PearlsPeril.Tracking;
using PearlsPeril.EllaRix;
using Alsanor.MinMVC;
using Alsanor.Signals;
using DG.Tweening;
using PearlsPeril.Logging;

namespace PearlsPeril.Interstitials {

	public class InterstitialsService : IInterstitialsService{

		[Inject] public IConfigService configService;
		[Inject] public IEnvironment environmentModel;
		[Inject] public IPlayerPrefsService playerPrefsService;
		[Inject] public TrackingService trackingService;
		[Inject] public ISceneService scenes;
		[Inject] public IBuyerSegmentationService buyerSegmentationService;
		[Inject] public IPPTime ppTime;
		[Inject] public ILog log;
		[Inject] public IEnvironment environment;
		
		/// <summary>
		/// Changed only by the MoPubManager handlers, and read through IsInterstitialLoaded.
		/// </summary>
		private bool isLoaded;
		
		private const int FROM_HOURS_TO_SECONDS = 3600;
		private const int FROM_DAYS_TO_SECONDS = 86400;
		
		/// <summary>
		/// Set from outside the service. It starts false, so ShouldShowInterstitials returns false
		/// until something sets it to true.
		/// </summary>
		public bool EligibleForInterstitial { get; set; }

		public InterstitialsService()
		{
			
		}

		private InterstitialsConfig.PlatformSpecificConfig InterstitialConfig { get; set; }
		private int LastPurchaseEpoch { get; set; }

		/// <summary>
		/// Chosen anew on every read. It depends on InterstitialConfig, so it cannot be used before
		/// Init has set that config.
		/// </summary>
		private string InterstitialAdUnit
		{
			get { return Device.IsLargeDevice() ? InterstitialConfig.adUnitTablet : InterstitialConfig.adUnitPhone; }
		}
		
		public void Init(StartResponseData startResponseData)
		{
			LastPurchaseEpoch = startResponseData.last_purchase;
			
			InterstitialsConfig interstitialsConfig = configService.Get<InterstitialsConfig>();
			
			InterstitialConfig = interstitialsConfig.GetConfigForCurrentPlatform(environmentModel.Config);

			// Runs only during Init, and measures from the last shown ad rather than a calendar
			// day. For example, 90000 s since the last ad exceeds 86400, so the count resets to 0.
			ResetDailyLimitIfTimePassed();

			MoPubPluginLoader.RegisterInterstitialAdUnitId(InterstitialAdUnit);

			// Handlers are added once here and removed by the [Cleanup] method below; calling Init
			// twice would subscribe them twice.
			RegisterCallbacks();
			
			Request();
		}

		private void RegisterCallbacks()
		{
			MoPubManager.onInterstitialLoadedEvent += HandleInterstitialLoaded;
			MoPubManager.onInterstitialFailedEvent += HandleInterstitialFailed;
			MoPubManager.onInterstitialShownEvent += HandleInterstitialShown;
			MoPubManager.onInterstitialDismissedEvent += HandleInterstitialClosed;
		}

		[Cleanup]
		public void UnregisterCallbacks()
		{
			MoPubManager.onInterstitialLoadedEvent -= HandleInterstitialLoaded;
			MoPubManager.onInterstitialFailedEvent -= HandleInterstitialFailed;
			MoPubManager.onInterstitialShownEvent -= HandleInterstitialShown;
			MoPubManager.onInterstitialDismissedEvent -= HandleInterstitialClosed;
		}

		public void Request()
		{
			// Called from Init and once an ad was shown, since a shown ad is spent.
			MoPub.requestInterstitialAd(InterstitialAdUnit, string.Empty);
		}

		public void Show()
		{
			MoPub.showInterstitialAd(InterstitialAdUnit);
		}

		private void SaveInterstitialInfo()
		{
			InterstitialsInfo interstitialInfo = playerPrefsService.Data.interstitials;

			interstitialInfo.lastSeenInterstitial = ppTime.UtcNowEpoch;
			interstitialInfo.interstitialsShownCount++;

			playerPrefsService.Save(data => data.interstitials = interstitialInfo);
		}

		private void HandleInterstitialLoaded(string adUnitId)
		{
			// The match result is assigned directly, so a load event for any other ad unit sets
			// isLoaded back to false.
			isLoaded = adUnitId.Equals(InterstitialAdUnit);
			
			if (environment.Config.IsCI || environment.Config.IsStaging)
			{
				log.Info("Interstitial Loaded");
			}
		}
		
		private void HandleInterstitialFailed(string errorMsg)
		{
			// The failure callback delivers only a message, so this unit's failures are recognised
			// by the unit id appearing in that text.
			if (errorMsg.Contains(InterstitialAdUnit))
			{
				isLoaded = false;

				log.Warn("InterstitialService: FAILED to load interstitial with error: " + errorMsg);
			}
		}
		
		
		private void HandleInterstitialShown(string adUnitId)
		{
			if (adUnitId.Equals(InterstitialAdUnit))
			{
				// The show is recorded before the next request. A displayed ad cannot be shown
				// again, so isLoaded stays false until the new load event arrives.
				SaveInterstitialInfo();
				isLoaded = false;
				Request();
				
				trackingService.TrackAd("ads__interstitial_open", TrackingSource.ADS_FROM_INTERSTITIAL);
			}
		}
		
		private void HandleInterstitialClosed(string adUnitId)
		{
			if (adUnitId.Equals(InterstitialAdUnit))
			{
				trackingService.TrackAd("ads__interstitial_close", TrackingSource.ADS_FROM_INTERSTITIAL);
			}
		}

		private void ResetDailyLimitIfTimePassed()
		{
			// The comparison is strict, so exactly 86400 s does not reset the count.
			if (TimeElapedSinceLastInterstitial > FROM_DAYS_TO_SECONDS)
			{
				playerPrefsService.Save(data => data.interstitials.interstitialsShownCount = 0);
			}
		}

		public bool ShouldShowInterstitials()
		{
			bool should = IsTimeBetweenInterstitialsElapsed() && !IsInterstitialDailyLimitReached() && IsTimeSinceLastPurchaseElapsed() 
			              && IsPlayerInBuyerSegment() && IsEligibleForInterstitial() && IsChapterUnlocked();
		
			return should;
		}

		public bool IsInterstitialLoaded()
		{
			return isLoaded;
		}
		
		private bool IsTimeBetweenInterstitialsElapsed()
		{
			// For example, 2 hours becomes 7200 s, and the check passes only once more than 7200 s
			// have elapsed.
			int timeBetweenInterstitialsToSeconds = InterstitialConfig.timeBetweenInterstitialsInHours * FROM_HOURS_TO_SECONDS;

			return TimeElapedSinceLastInterstitial > timeBetweenInterstitialsToSeconds;
		}
		
		private bool IsInterstitialDailyLimitReached()
		{
			int currentInterstitialsCount = playerPrefsService.Data.interstitials.interstitialsShownCount;

			// With a maximum of 3 and a stored count of 3, the limit counts as reached and no
			// further ad is allowed.
			return currentInterstitialsCount >= InterstitialConfig.maxInterstitialsPerDay;
		}
		
		private bool IsTimeSinceLastPurchaseElapsed()
		{
			int timeSinceLastPurchase = ppTime.UtcNowEpoch - LastPurchaseEpoch;
			
			//We don't want to show interstitials very soon after the player has purchased
			int timeSinceLastPurchaseInSeconds = InterstitialConfig.daysSinceLastPurchase * FROM_DAYS_TO_SECONDS;

			// With daysSinceLastPurchase 7, the threshold is 604800 s, and LastPurchaseEpoch comes
			// from the start response given to Init.
			return timeSinceLastPurchase > timeSinceLastPurchaseInSeconds;
		}

		public bool IsPlayerInBuyerSegment()
		{
			// The segment enum is compared by its integer value, so segments numbered at or below
			// the config value pass.
			int playerBuyerSegment = (int)buyerSegmentationService.BuyerSegment;

			//The config contains the buyer segment up to which we want to show the interstitials.
			return playerBuyerSegment <= InterstitialConfig.enableUpToBuyerSegment;
		}

		public bool IsChapterUnlocked()
		{
			return scenes.LastUnlockedChapterNumber >= InterstitialConfig.unlockedChapter;
		}

		private bool IsEligibleForInterstitial()
		{
			return EligibleForInterstitial;
		}
		
		private int TimeElapedSinceLastInterstitial
		{
			get
			{
				int lastSeenInterstitial = playerPrefsService.Data.interstitials.lastSeenInterstitial;
				// Both values are epoch seconds held as int, so the result is in seconds.
				int elapsedSinceLast = ppTime.UtcNowEpoch - lastSeenInterstitial;
                
				return elapsedSinceLast;
			}
		}
	}
}
