/*
 * Wraps MoPub interstitial ads in a small state machine held in InterstitialState. The constructor
 * resets the plugin, loads it for the device's ad unit and subscribes to MoPubManager's
 * interstitial events. Those event handlers move the state and raise OnReturnControl or
 * OnClickableStateChange. Callers request with RequestXLinkInterstitial, check
 * IsXLinkInterstitialReady, then call ShowXLinkInterstitial, which does nothing unless a loaded ad
 * is held. Cleanup removes the subscriptions and resets the plugin.
 */
using System;
using MinMVC;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.UnityFramework;

namespace PearlsPeril.EllaRix
{
	public class EllaRixXLinkService : IEllaRixXLinkService
	{
		const string ELLARIX_MOPUB_AD_UNIT_PHONE = "YOUR_MOPUB_AD_UNIT_ID_PHONE";
		const string ELLARIX_MOPUB_AD_UNIT_TABLET = "YOUR_MOPUB_AD_UNIT_ID_TABLET";

		[Inject] public TrackingService trackingService;
		[Inject] public SessionService sessionService;
		[Inject] public LocalizationService localizationService;

		/// <summary>
		/// Both events start with an empty handler, so they can be invoked without a null check
		/// even when nobody has subscribed.
		/// </summary>
		public event Action OnReturnControl = () => { };
		public event Action<bool> OnClickableStateChange = (a) => { };

		public EllaRixXLinkService()
		{
			MoPub.Cleanup();
			MoPub.loadPluginsForAdUnits(new[] { InterstitialAdUnit });
			MoPubManager.onInterstitialLoadedEvent += onInterstitialLoadedEvent;
			MoPubManager.onInterstitialFailedEvent += onInterstitialFailedEvent;
			MoPubManager.onInterstitialShownEvent += onInterstitialShownEvent;
			MoPubManager.onInterstitialClickedEvent += onInterstitialClickedEvent;
			MoPubManager.onInterstitialDismissedEvent += onInterstitialDismissedEvent;
			MoPubManager.onInterstitialExpiredEvent += onInterstitialExpiredEvent;
			InterstitialState = State.Idle;
		}

		public enum State
		{
			Idle,
			RequestingInterstitial,
			HaveInterstitial,
			InterstitialFailed,
			ShowingInterstitial
		}

		private State _state;
		public State InterstitialState
		{
			get { return _state; }
			private set
			{
				if (value != _state)
				{
					_state = value;
				}
			}
		}

		/// <summary>
		/// Evaluated on every access, so the phone or tablet unit is picked again for each request
		/// and show call.
		/// </summary>
		private string InterstitialAdUnit => PPAdapters.Device.IsLargeDevice()
			? ELLARIX_MOPUB_AD_UNIT_TABLET
			: ELLARIX_MOPUB_AD_UNIT_PHONE;

		public bool IsDismissed { get; set; }

		public bool IsClickable
		{
			get { return isClickable; }
			// Raises OnClickableStateChange on every assignment, even when the value does not
			// change.
			set
			{
				isClickable = value;
				OnClickableStateChange(IsClickable);
			}
		}

		bool isClickable;

		[Cleanup]
		void Cleanup()
		{
			MoPubManager.onInterstitialLoadedEvent -= onInterstitialLoadedEvent;
			MoPubManager.onInterstitialFailedEvent -= onInterstitialFailedEvent;
			MoPubManager.onInterstitialShownEvent -= onInterstitialShownEvent;
			MoPubManager.onInterstitialClickedEvent -= onInterstitialClickedEvent;
			MoPubManager.onInterstitialDismissedEvent -= onInterstitialDismissedEvent;
			MoPubManager.onInterstitialExpiredEvent -= onInterstitialExpiredEvent;
			// Replaces every subscriber of OnClickableStateChange with an empty handler;
			// OnReturnControl keeps its subscribers.
			OnClickableStateChange = (a) => { };
			IsDismissed = false;
			MoPub.Cleanup();
		}

		/// <summary>
		/// A pending request is not duplicated. An ad that is already loaded only re-raises the
		/// clickable state. Idle, InterstitialFailed and ShowingInterstitial all start a new
		/// request.
		/// </summary>
		public void RequestXLinkInterstitial()
		{
			if (InterstitialState == State.RequestingInterstitial)
			{
				return;
			}
			if (InterstitialState == State.HaveInterstitial)
			{
				IsClickable = true;
				return;
			}
			string keywords = CreateKeywords();
			MoPub.requestInterstitialAd(InterstitialAdUnit, keywords);
			InterstitialState = State.RequestingInterstitial;
		}

		/// <summary>
		/// Only the language keyword goes in for now, e.g. "language:" plus the locale code.
		/// </summary>
		string CreateKeywords()
		{
			string keywords = string.Empty;
			keywords += CreateLanguageKeyword();
			return keywords;
		}

		string CreateLanguageKeyword()
		{
			var language = localizationService.DetermineLanguage();
			var map = LocalizationService.crowdinCodeForLanguage;
			// A language missing from the map falls back to the English code; if English is also
			// missing, the indexer throws KeyNotFoundException.
			if (!map.TryGetValue(language, out var crowdinLocale))
			{
				crowdinLocale = map[AlsanorSystemLanguage.English];
			}
			return "language:" + crowdinLocale;
		}

		public void ShowXLinkInterstitial()
		{
			if (InterstitialState == State.HaveInterstitial)
			{
				// The session flag is raised before the ad is shown.
				sessionService.OverrideNecessaryRestart = true;
				MoPub.showInterstitialAd(InterstitialAdUnit);
			}
		}

		public bool IsXLinkInterstitialReady()
		{
			return InterstitialState == State.HaveInterstitial;
		}

		private void onInterstitialLoadedEvent(string height)
		{
			InterstitialState = State.HaveInterstitial;
			IsClickable = true;
		}

		/// <summary>
		/// InterstitialFailed is not checked by RequestXLinkInterstitial, so the next request
		/// retries.
		/// </summary>
		private void onInterstitialFailedEvent(string errorMsg)
		{
			InterstitialState = State.InterstitialFailed;
			OnReturnControl();
			AlsanorDebug.Log(">>> FAILED to load interstitial.");
		}

		private void onInterstitialShownEvent(string response)
		{
			InterstitialState = State.ShowingInterstitial;
			trackingService.Track("ui_usage__EventShowEllaRix", null);
		}

		private void onInterstitialClickedEvent(string response)
		{
			// A click resets the state to Idle, so the next request fetches a fresh ad.
			InterstitialState = State.Idle;
			trackingService.Track("ui_usage__EventApplicationClosed", null);
		}

		private void onInterstitialDismissedEvent(string response)
		{
			// Only Cleanup sets IsDismissed back to false.
			IsDismissed = true;
			InterstitialState = State.Idle;
			trackingService.Track("ui_usage__EventButtonBack", null);
			OnReturnControl();
		}

		private void onInterstitialExpiredEvent(string adUnitId)
		{
			InterstitialState = State.Idle;
			OnReturnControl();
			AlsanorDebug.Log(">>> EXPIRED interstitial.");
		}
	}
}
