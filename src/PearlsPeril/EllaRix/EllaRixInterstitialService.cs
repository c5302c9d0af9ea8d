/*
 * Manages one MoPub interstitial for the Flyin entry point through a small state machine. Init
 * runs after injection: it resolves the ad unit id for the current environment, registers it with
 * the plugin loader, subscribes to six MoPub interstitial events and sets the state to Idle.
 * RequestInterstitial asks MoPub for an ad with a language keyword. The loaded event moves the
 * state to HaveInterstitial, and only then can ShowInterstitial display the ad. The shown,
 * clicked, dismissed, expired and failed events move the state on, and failure, dismissal and
 * expiry also raise OnReturnControl so the caller regains control.
 */
using System;
using PearlsPeril.Config;
using PearlsPeril.Environment;
using PearlsPeril.Localization;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using Alsanor.MinMVC;

namespace PearlsPeril.EllaRix
{
	public class EllaRixInterstitialService : IEllaRixInterstitialService
    {
        [Inject]
        public TrackingService trackingService;

        [Inject]
        public SessionService sessionService;

        [Inject]
        public ILocalizationService localizationService;

        [Inject]
        public IEnvironment environmentModel;
        [Inject]
        public IConfigService configService;

        [Inject]
        public ILog log;

		public enum State
		{
			Idle,
			RequestingInterstitial,
			HaveInterstitial,
			InterstitialFailed,
			ShowingInterstitial
		};

        private State _state;

        /// <summary>
        /// Both events start with an empty handler, so they can be raised without a null check.
        /// </summary>
        public event Action OnReturnControl = () => { };
        public event Action<bool> OnClickableStateChange = (a) => { };

        public State InterstitialState
        {
            get
            {
                return _state;
            }
            private set
            {
                if (value != _state)
                {
                    _state = value;
                }
            }
        }

        public bool IsDismissed { get; set; }

        private bool isClickable;
        public bool IsClickable
        {
            get { return isClickable; }
            set
            {
                // Every assignment raises OnClickableStateChange, even when the value is
                // unchanged.
                isClickable = value;
                OnClickableStateChange(IsClickable);
            }
        }

        private string interstitialAdUnit;

        [PostInjection]
        public void Init()
        {
            var config = configService.Get<EllaRixConfig>();
            interstitialAdUnit = config.GetAdUnitIdForEnvironment(EllaRixConfig.EntryPoint.Flyin, environmentModel.Config);
            MoPubPluginLoader.RegisterInterstitialAdUnitId(interstitialAdUnit);
            MoPubManager.onInterstitialLoadedEvent += onInterstitialLoadedEvent;
            MoPubManager.onInterstitialFailedEvent += onInterstitialFailedEvent;
            MoPubManager.onInterstitialShownEvent += onInterstitialShownEvent;
            MoPubManager.onInterstitialClickedEvent += onInterstitialClickedEvent;
            MoPubManager.onInterstitialDismissedEvent += onInterstitialDismissedEvent;
            MoPubManager.onInterstitialExpiredEvent += onInterstitialExpiredEvent;
            InterstitialState = State.Idle;
        }

        [Cleanup]
		private void Cleanup()
		{
			MoPubManager.onInterstitialLoadedEvent -= onInterstitialLoadedEvent;
			MoPubManager.onInterstitialFailedEvent -= onInterstitialFailedEvent;
			MoPubManager.onInterstitialShownEvent -= onInterstitialShownEvent;
			MoPubManager.onInterstitialClickedEvent -= onInterstitialClickedEvent;
			MoPubManager.onInterstitialDismissedEvent -= onInterstitialDismissedEvent;
			MoPubManager.onInterstitialExpiredEvent -= onInterstitialExpiredEvent;
            // Drops every OnClickableStateChange subscriber by replacing the list with an empty
            // delegate; OnReturnControl subscribers are kept.
            OnClickableStateChange = delegate { };
            IsDismissed = false;
		}

		public void RequestInterstitial()
		{
            // A request already in flight is not repeated; an ad that is already loaded is not
            // fetched again, but it marks the ad clickable again, which notifies listeners.
            if (InterstitialState == State.RequestingInterstitial)
            {
                return;
            }
            if (InterstitialState == State.HaveInterstitial)
			{
                IsClickable = true;
				return;
			}
			// Idle, InterstitialFailed and ShowingInterstitial all fall through to a new request.
			string keywords = CreateKeywords();
			MoPub.requestInterstitialAd(interstitialAdUnit, keywords);
			InterstitialState = State.RequestingInterstitial;
		}

		private string CreateKeywords()
		{
			string keywords = string.Empty;
			keywords += CreateLanguageKeyword();
			return keywords;
		}

		private string CreateLanguageKeyword()
		{
			// A detected language with no entry in the code map falls back to the English code, so
			// the keyword is always "language:" followed by a mapped code.
			AlsanorSystemLanguage language = localizationService.DetermineLanguage();
            var languageToCrowdinCode = LocalizationService.crowdinCodeForLanguage;
            string code;
            if (!languageToCrowdinCode.TryGetValue(language, out code))
            {
                code = languageToCrowdinCode[AlsanorSystemLanguage.English];
            }
            return "language:" + code;
		}

		public void ShowInterstitial()
		{
			if (InterstitialState == State.HaveInterstitial)
			{
                // Outside HaveInterstitial the call does nothing; otherwise the session flag is
                // set before control passes to the ad.
                sessionService.OverrideNecessaryRestart = true;
				MoPub.showInterstitialAd(interstitialAdUnit);
			}
		}

		public bool IsXLinkInterstitialReady()
		{
			return InterstitialState == State.HaveInterstitial;
		}

		private void onInterstitialLoadedEvent(string adUnitId)
		{
			// Handlers act only on events for this ad unit, because the MoPub events are shared by
			// every subscriber.
			if (adUnitId.Equals(interstitialAdUnit))
			{
				InterstitialState = State.HaveInterstitial;
                IsClickable = true;
			}
		}

		private void onInterstitialFailedEvent(string errorMsg)
		{
			// The failure event carries a message rather than an id, so the match is a substring
			// test for this ad unit id.
			if (errorMsg.Contains(interstitialAdUnit))
			{
				InterstitialState = State.InterstitialFailed;
                OnReturnControl();
                log.Warn(">>> FAILED to load interstitial.");
			}
		}

		private void onInterstitialShownEvent(string adUnitId)
		{
			if (adUnitId.Equals(interstitialAdUnit))
			{
				InterstitialState = State.ShowingInterstitial;
				trackingService.Track("ui_usage__EventShowEllaRix");
			}
		}

		private void onInterstitialClickedEvent(string adUnitId)
		{
			if (adUnitId.Equals(interstitialAdUnit))
			{
				// A click returns the state to Idle without raising OnReturnControl.
				InterstitialState = State.Idle;
				trackingService.Track("ui_usage__EventApplicationClosed");
			}
		}

		private void onInterstitialDismissedEvent(string adUnitId)
		{
			if (adUnitId.Equals(interstitialAdUnit))
			{
                // After a dismissal, EllaRixTrigger stops firing until Cleanup resets this
                // flag.
                IsDismissed = true;
				InterstitialState = State.Idle;
				trackingService.Track("ui_usage__EventButtonBack");
                OnReturnControl();
			}
		}

		private void onInterstitialExpiredEvent(string adUnitId)
        {
            if (adUnitId.Equals(interstitialAdUnit))
            {
                // An expired ad returns the state to Idle, so the next request fetches a fresh ad
                // instead of reusing it.
                InterstitialState = State.Idle;
                OnReturnControl();
                log.Info(">>> EXPIRED interstitial.");
            }
        }
	}
}
