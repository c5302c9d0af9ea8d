// Stand-in for the Fyber SDK (FyberPlugin): no ad to show. Requests answer "no fill" on the next frame,
// unless a test's own call set an ad available with Fyber.StandIn.FillNextRequest; such an ad plays to its end.
using System;
using UnityEngine;

namespace FyberPlugin
{
	public enum AdFormat
	{
		REWARDED_VIDEO,
		OFFER_WALL
	}

	public class Ad
	{
		internal Ad(AdFormat adFormat, string placementId)
		{
			AdFormat = adFormat;
			PlacementId = placementId;
		}

		public AdFormat AdFormat { get; private set; }

		public string PlacementId { get; private set; }

		public void Start()
		{
			Engine.RunOnMainThread(() =>
			{
				FyberCallback.AdStarted?.Invoke(this);
				Engine.RunOnMainThread(() => FyberCallback.AdFinished?.Invoke(new AdResult(AdFormat, "CLOSE_FINISHED")));
			});
		}
	}

	public class AdResult
	{
		internal AdResult(AdFormat adFormat, string message)
		{
			AdFormat = adFormat;
			Message = message;
		}

		public AdFormat AdFormat { get; private set; }

		public string Message { get; private set; }
	}

	public class RequestError
	{
		internal RequestError(string description) { Description = description; }

		public string Description { get; private set; }
	}

	public static class FyberCallback
	{
		public static Action<Ad> AdAvailable;
		public static Action<AdFormat> AdNotAvailable;
		public static Action<RequestError> RequestFail;
		public static Action<Ad> AdStarted;
		public static Action<AdResult> AdFinished;
		public static Action<string> NativeError;
	}

	public static class CacheManager
	{
		/// <summary>
		/// Does nothing in this stub, unlike the SDK, where it starts caching ads ahead of their
		/// requests.
		/// </summary>
		public static void StartPrecaching() { }
	}

	public static class FyberLogger
	{
		public static void EnableLogging(bool shouldLog) { }
	}

	public class Fyber
	{
		internal static bool Started;

		Fyber() { }

		/// <summary>
		/// The app id is ignored here, as are the user id and security token below, while the SDK
		/// starts with them.
		/// </summary>
		public static Fyber With(string appId) { return new Fyber(); }

		public Fyber WithManualPrecaching() { return this; }

		public Fyber WithUserId(string userId) { return this; }

		public Fyber WithSecurityToken(string securityToken) { return this; }

		public void Start() { Started = true; }

		internal static void Request(AdFormat format)
		{
			Engine.RunOnMainThread(() =>
			{
				if (!Started)
					FyberCallback.RequestFail?.Invoke(new RequestError("The SDK was not started."));
				else if (StandIn.fillNext)
				{
					StandIn.fillNext = false;
					FyberCallback.AdAvailable?.Invoke(new Ad(format, ""));
				}
				else
					FyberCallback.AdNotAvailable?.Invoke(format);
			});
		}

		public static class StandIn
		{
			internal static bool fillNext;

			// The next ad request finds an ad.
			public static void FillNextRequest() { fillNext = true; }
		}
	}

	public class RewardedVideoRequester
	{
		RewardedVideoRequester() { }

		public static RewardedVideoRequester Create() { return new RewardedVideoRequester(); }

		public RewardedVideoRequester NotifyUserOnCompletion(bool notifyUserOnCompletion) { return this; }

		public void Request() { Fyber.Request(AdFormat.REWARDED_VIDEO); }
	}

	public class OfferWallRequester
	{
		OfferWallRequester() { }

		public static OfferWallRequester Create() { return new OfferWallRequester(); }

		public void Request() { Fyber.Request(AdFormat.OFFER_WALL); }
	}
}
