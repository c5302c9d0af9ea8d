// Stand-in for the MoPub SDK: no ad to show. Banner and interstitial requests fail with "no fill" on the next
// frame, unless a test's own call set an ad available with MoPub.StandIn.FillNextRequest.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum MoPubAdPosition
{
	Centered
}

public static class MoPubManager
{
	public static event Action<float> onAdLoadedEvent;
	public static event Action<string> onAdFailedEvent;
	public static event Action<string> onInterstitialLoadedEvent;
	public static event Action<string> onInterstitialFailedEvent;
	public static event Action<string> onInterstitialShownEvent;
	public static event Action<string> onInterstitialClickedEvent;
	public static event Action<string> onInterstitialDismissedEvent;
	public static event Action<string> onInterstitialExpiredEvent;

	internal static void BannerAnswered(bool filled)
	{
		if (filled)
			onAdLoadedEvent?.Invoke(50f);
		else
			onAdFailedEvent?.Invoke(MoPub.NoFill);
	}

	internal static void InterstitialAnswered(string adUnitId, bool filled)
	{
		if (filled)
			onInterstitialLoadedEvent?.Invoke(adUnitId);
		else
			onInterstitialFailedEvent?.Invoke(MoPub.NoFill);
	}

	internal static void InterstitialShown(string adUnitId)
	{
		onInterstitialShownEvent?.Invoke(adUnitId);
		onInterstitialDismissedEvent?.Invoke(adUnitId);
	}
}

public static class MoPub
{
	internal const string NoFill = "No ads found.";
	static readonly HashSet<string> loadedInterstitials = new HashSet<string>();

	public static void loadPluginsForAdUnits(string[] adUnitIds) { }

	public static void loadBannerPluginsForAdUnits(string[] adUnitIds) { }

	public static void loadInterstitialPluginsForAdUnits(string[] adUnitIds) { }

	public static void Cleanup() { loadedInterstitials.Clear(); }

	public static void createBanner(string adUnitId, MoPubAdPosition position)
	{
		bool filled = StandIn.TakeFill();
		Engine.RunOnMainThread(() => MoPubManager.BannerAnswered(filled));
	}

	public static void showBanner(string adUnitId, bool shouldShow) { }

	public static void destroyBanner(string adUnitId) { }

	public static void requestInterstitialAd(string adUnitId, string keywords = "")
	{
		bool filled = StandIn.TakeFill();
		Engine.RunOnMainThread(() =>
		{
			if (filled)
				loadedInterstitials.Add(adUnitId);
			MoPubManager.InterstitialAnswered(adUnitId, filled);
		});
	}

	// Only a loaded interstitial shows; it is shown and closed again on the next frame.
	public static void showInterstitialAd(string adUnitId)
	{
		if (loadedInterstitials.Remove(adUnitId))
			Engine.RunOnMainThread(() => MoPubManager.InterstitialShown(adUnitId));
	}

	public static class StandIn
	{
		static bool fillNext;

		// The next banner or interstitial request finds an ad.
		public static void FillNextRequest() { fillNext = true; }

		internal static bool TakeFill()
		{
			bool filled = fillNext;
			fillNext = false;
			return filled;
		}
	}
}
