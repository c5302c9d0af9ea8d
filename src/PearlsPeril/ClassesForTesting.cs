using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UnityFramework;


namespace PearlsPeril
{
	namespace Shared
	{
		public class SessionService : ISessionService
		{
			/// <summary>
			/// Upper bound, in seconds, between going inactive and becoming active again; a longer
			/// gap forces a restart in DidBecomeActive.
			/// </summary>
			private const int MAX_PAUSED_TIMESPAN_SECONDS = 42;

			[Inject]
			public GameStateServices.IGameStateService gameDataService;

			[Inject]
			public GameState.IPlayerPrefsService playerPrefsService;

			[Inject]
			public GameState.IIsoItemManager isoItemManager;

			[Inject]
			public TrackingService tracking;

			[Inject]
			public ILifeCycle lifeCycle;

			[Inject]
			public IPPTime ppTime;

			[Inject]
			public Logging.ILog log;

			/// <summary>
			/// Fired by ForceRestart; Init attaches the caller's restart action to it with
			/// AddListenerOnce.
			/// </summary>
			public readonly PPSignal onRestartNecessarySignal = new PPSignal();

			Tracking.AppLaunchSource sessionLaunchSource = null;

			/// <summary>
			/// One-shot bypass: when set, the next DidBecomeActive skips the clock check and clears
			/// it, and WillBecomeInactive leaves the stored timestamp unchanged.
			/// </summary>
			public bool OverrideNecessaryRestart { get; set; }

			public bool DidBuyTargetedOffer { get; set; }

			public bool dailyPuzzlePopupSeen = false;

			public bool islandSeen = false;

			public bool salesDisabled = false;

			public bool shareProgress = false;

			public Deeplink deeplink = null;

			/// <summary>
			/// A count of 0 or 1 both count as the first session; 2 or more does not.
			/// </summary>
			public bool IsFirstSession
			{
				get
				{
					return gameDataService.GameData.session_count <= 1;
				}
			}

			public int DaysSinceInstall
			{
				get
				{
					return gameDataService.GameData.days_since_install;
				}
			}

			public string SessionId { get; set; }

			public string DeviceUId { get; set; }

			public int IslandVisits { get; set; }

			public int PrestigeOnSessionStart { get; private set; }

			public string openShopWithCategory;

			public Island.InventoryTabType openInventoryWithCategory;

			/// <summary>
			/// A null backing value reads as DEFAULT, so assigning null restores the default
			/// source.
			/// </summary>
			public Tracking.AppLaunchSource SessionLaunchSource
			{
				get
				{
					if (sessionLaunchSource == null)
						return Tracking.AppLaunchSource.DEFAULT;

					return sessionLaunchSource;
				}
				set
				{
					sessionLaunchSource = value;
				}
			}

			/// <summary>
			/// Flags live only as long as this instance and are never written to player prefs;
			/// adding a flag twice has no extra effect.
			/// </summary>
			private readonly System.Collections.Generic.HashSet<string> sessionFlags = new System.Collections.Generic.HashSet<string>();

			public void SetSessionFlag(string flag)
			{
				sessionFlags.Add(flag);
			}

			public bool HasSessionFlag(string flag)
			{
				return sessionFlags.Contains(flag);
			}

			public bool displayHelpShiftConversation = false;

			/// <summary>
			/// Ends the session when the container cleans up, so the marker is cleared and the
			/// last-session fields are updated.
			/// </summary>
			[Cleanup]
			public void Reset()
			{
				EndSession();
			}

			/// <summary>
			/// Ends the session before dispatching, so the marker is already cleared when the
			/// restart action runs and the next Init does not report a crash.
			/// </summary>
			public void ForceRestart()
			{
				AddBreadcrumb("Force Restart");

				EndSession();
				onRestartNecessarySignal.Dispatch();
			}

			/// <summary>
			/// True while at most two scenes exist in the game data and the item with id 25 is not
			/// yet owned.
			/// </summary>
			public bool IntroTutorialSecondHOSceneActive
			{
				get
				{
					var scenes = gameDataService.GameData.scenes;
					return scenes.Count <= 2 && !isoItemManager.HasItem(25);
				}
			}

			/// <summary>
			/// The marker check runs before the listeners are attached, so the marker left by the
			/// previous run is read before DidBecomeActive can set it again.
			/// </summary>
			public void Init(Action restart)
			{
				AddBreadcrumb("Init Service");
				CheckOldAndSetNewSessionMarker();
				PrestigeOnSessionStart = gameDataService.GameData.prestige;

				lifeCycle.DidBecameActiveSignal.AddListener(DidBecomeActive);
				lifeCycle.WillBecomeInactiveSignal.AddListener(WillBecomeInactive);
				lifeCycle.QuitSignal.AddListener(OnQuit);

				onRestartNecessarySignal.AddListenerOnce(restart);
			}

			private void DidBecomeActive()
			{
				// The marker is set before the editor and WebGL early return, so it is set again
				// on every resume on all platforms.
				AddBreadcrumb("Session DidBecomeActive");

				SetSessionMarker();

				// Do not handle any session changes in these either cases:
				if (UnityEngine.Application.isEditor || Environment.EnvironmentConfig.IsRunningWebGL())
					return;

				// Example: inactive at epoch 1000 and active at 1030 gives a 30-second gap, so
				// nothing happens. At 1050 the gap is 50, which is over 42, so a restart is
				// forced. If the clock now reads 990, it is earlier than the stored time, which
				// also forces a restart.
				if (!OverrideNecessaryRestart)
				{
					bool timeSetBetweenSessions = ppTime.UtcNowEpoch < lastKnownEpochTime;
					bool sessionPausedForTooLong = ppTime.UtcNowEpoch - lastKnownEpochTime > MAX_PAUSED_TIMESPAN_SECONDS;

					// this is a cheat. no good! stop it.
					if (timeSetBetweenSessions || sessionPausedForTooLong)
						ForceRestart();
				}
				else
				{
					OverrideNecessaryRestart = false;
				}
			}

			/// <summary>
			/// Static, so it is shared by all instances and kept across re-created services for the
			/// life of the process; it is written only in WillBecomeInactive.
			/// </summary>
			static int lastKnownEpochTime = 0;

			private void WillBecomeInactive()
			{
				AddBreadcrumb("Session WillBecomeInactive");

				// Clears the marker when the app pauses. A crash while paused therefore leaves no
				// marker, and DidBecomeActive sets it again on resume.
				EndSession();

				if (!OverrideNecessaryRestart)
					lastKnownEpochTime = ppTime.UtcNowEpoch;
			}

			private void OnQuit()
			{
				AddBreadcrumb("Session OnQuit");

				// Ends the session before sending the session-end event.
				EndSession();
				tracking.TrackSessionEnd();
			}

			private void EndSession()
			{
				// The marker is cleared and written out first; the last-session duration and end
				// date are then set on the prefs data object.
				RemoveSessionMarker();

				playerPrefsService.Data.lastSessionDuration = ppTime.SessionDuration;
				playerPrefsService.Data.lastSessionEndDate = ppTime.UtcNow;
			}

			private void CheckOldAndSetNewSessionMarker()
			{
				// HasOpenSession is evaluated again for the branch below; the marker does not
				// change in between.
				AddBreadcrumb("Check Session Marker, marker:" + HasOpenSession());

				// A marker still set here means the previous run never reached EndSession. It is
				// logged as a possible native crash, and its time is stored in LastManagedCrash;
				// the marker stays set.
				if (HasOpenSession())
				{
					// We cannot use the playerPrefs instance - as it was not fully initialized when this
					// method is called. Also no need: The Marker was just restored from PlayerPrefs!
					if (Environment.EnvironmentConfig.IsRunningWebGL())
						return;

					var userId = playerPrefsService.Auth.userId;
					Alsanor.Services.ErrorAnalytics.Log.Warning("Native Crash happened?",
						"Previous open SessionMarker detected.",
						new System.Collections.Generic.Dictionary<string, object>()
				{
						{ "user_id", userId }
				});

					// Static property on the prefs class, so it is written without going through
					// the injected instance.
					GameState.PlayerPrefsService.LastManagedCrash = ppTime.UtcNow;
				}
				else
				{
					SetSessionMarker();
				}
			}

			/// <summary>
			/// Sets the static marker, then WriteData writes the prefs so the marker survives a
			/// crash.
			/// </summary>
			private void SetSessionMarker()
			{
				GameState.PlayerPrefsService.OpenSessionMarker = true;

				playerPrefsService.WriteData();
				AddBreadcrumb("Set Session Marker");
			}

			private void RemoveSessionMarker()
			{
				GameState.PlayerPrefsService.OpenSessionMarker = false;

				playerPrefsService.WriteData();
				AddBreadcrumb("Remove Session Marker");
			}

			/// <summary>
			/// Static, so it can be queried before an instance exists; it reads the same marker
			/// that Set/RemoveSessionMarker write.
			/// </summary>
			public static bool HasOpenSession()
			{
				return GameState.PlayerPrefsService.OpenSessionMarker;
			}

			/// <summary>
			/// The first call for a scene stores 1 and later calls add 1; counts are kept in memory
			/// only.
			/// </summary>
			public void InformScenePlayed(string sceneId)
			{
				if (!scenesPlayedTracker.ContainsKey(sceneId))
					scenesPlayedTracker[sceneId] = 1;
				else
					scenesPlayedTracker[sceneId]++;
			}

			/// <summary>
			/// A scene that was never reported returns 0 rather than throwing.
			/// </summary>
			public int GetScenePlayedCount(string sceneId)
			{
				if (!scenesPlayedTracker.ContainsKey(sceneId))
					return 0;
				return scenesPlayedTracker[sceneId];
			}

			private readonly System.Collections.Generic.Dictionary<string, int> scenesPlayedTracker = new System.Collections.Generic.Dictionary<string, int>();

			/// <summary>
			/// Adds the prefix and the elapsed real time, for example "[SessionService] Init
			/// Service after 3.2 seconds". The message is sent both to the trace log and to the
			/// error-analytics breadcrumb trail.
			/// </summary>
			private void AddBreadcrumb(string message)
			{
				message = string.Format("[SessionService] {0} after {1} seconds",
					message,
					ppTime.RealtimeSinceStartup
				);

				log.Trace(message);
				Alsanor.Services.ErrorAnalytics.ErrorAnalytics.AddBreadcrumb(message);
			}
		}

		/// <summary>
		/// Deep link carried in a notification payload as one key/value pair: the key is the Link
		/// enum name and the value is a free-form parameter string.
		/// </summary>
		public class Deeplink
		{
			public enum Link
			{
				FocusIso,
				Test
			}
			public Link link;
			public string parameter = string.Empty;

			/// <summary>
			/// Returns a single-entry dictionary, for example {"FocusIso": "4,7"} for an item at
			/// grid position 4,7; FromNotification reads that shape back.
			/// </summary>
			public System.Collections.Generic.Dictionary<string, string> GetNotificationObject()
			{
				return new System.Collections.Generic.Dictionary<string, string>() { { link.ToString(), parameter } };
			}

			public static Deeplink CreateFocusOnItem(Island.IsoItem item)
			{
				var notification = new Deeplink();
				notification.link = Deeplink.Link.FocusIso;
				// Uses the item's displayed grid position, joined as "x,y" with no spaces.
				notification.parameter = string.Format("{0},{1}", item.DisplayedGridPosition.x, item.DisplayedGridPosition.y);
				return notification;
			}

			/// <summary>
			/// Leaves parameter as the empty string from its field initializer.
			/// </summary>
			public static Deeplink CreateTestDeeplink()
			{
				var notification = new Deeplink();
				notification.link = Deeplink.Link.Test;
				return notification;
			}

			/// <summary>
			/// Keys are matched exactly against the Link enum names, and the first match in the
			/// dictionary's enumeration order wins. Keys that match no name are ignored, and null
			/// is returned when none match.
			/// </summary>
			public static Deeplink FromNotification(System.Collections.IDictionary userInfo)
			{
				var allowedLinkNames = Enum.GetNames(typeof(Link)).ToList();

				foreach (var key in userInfo.Keys)
				{
					if (allowedLinkNames.Contains(key.ToString()))
					{
						var link = (Link)Enum.Parse(typeof(Link), key.ToString());
						var notification = new Deeplink();
						notification.link = link;
						// A null value becomes an empty parameter instead of the string "null".
						notification.parameter = userInfo[key] == null ? string.Empty : userInfo[key].ToString();
						return notification;
					}
				}

				return null;
			}
		}
	}
}

/// <summary>
/// Starts the Adjust SDK for the current platform and forwards events and purchases to it.
/// </summary>
public class AdjustService : PearlsPeril.Shared.IAdjustService
{
	[Alsanor.MinMVC.Inject] public PearlsPeril.Environment.IEnvironment environmentModel;

	[Alsanor.MinMVC.Inject] public PearlsPeril.Config.IConfigService configService;

	[Alsanor.MinMVC.Inject] public PearlsPeril.Logging.ILog log;

	[Alsanor.MinMVC.Inject] public PearlsPeril.Shared.TrackingService trackingService;

	public PearlsPeril.Config.AdjustConfig.PlatformSpecificConfig AdjustAppConfig { get; private set; }

	/// <summary>
	/// If no config exists for the platform, only an error is logged; the SDK is not started and
	/// AdjustAppConfig stays null.
	/// </summary>
	public void Init()
	{
		var config = configService.Get<PearlsPeril.Config.AdjustConfig>();

		AdjustAppConfig = config.GetConfigForCurrentPlatform(environmentModel.Config);

		if (AdjustAppConfig != null) {
			string appToken = AdjustAppConfig.appToken;

			// Production builds report to the Production environment; all other builds report to
			// Sandbox.
			com.adjust.sdk.AdjustEnvironment environment = environmentModel.Config.IsProduction ?
				com.adjust.sdk.AdjustEnvironment.Production :
				com.adjust.sdk.AdjustEnvironment.Sandbox;

			// The device identifier is attached under "mid" both as a callback parameter and as a
			// partner parameter. Both are added before start, so the first session already carries
			// them.
			com.adjust.sdk.Adjust.addSessionCallbackParameter("mid", Alsanor.Core.DeviceInfo.DeviceId.uniqueIdentifier);
			com.adjust.sdk.Adjust.addSessionPartnerParameter("mid", Alsanor.Core.DeviceInfo.DeviceId.uniqueIdentifier);

			com.adjust.sdk.AdjustConfig adjustConfig = new com.adjust.sdk.AdjustConfig(appToken, environment, true);
			// Suppress turns off the SDK's own log output.
			adjustConfig.setLogLevel(com.adjust.sdk.AdjustLogLevel.Suppress);

			PearlsPeril.Environment.AdjustSDKSigningKey key = environmentModel.Config.adjustSDKSigningKey;

			// Passes the signing-key fields from the environment config to the SDK config before
			// start.
			adjustConfig.setAppSecret(key.secretID, key.info1, key.info2, key.info3, key.info4);

			com.adjust.sdk.Adjust.start(adjustConfig);
			// Sent only after start returns, so the event marks a started SDK.
			trackingService.Track("funnel__adjust_sdk_initialised");
		}
		else
		{
			log.Error("AdjustService: Missing config for", environmentModel.Config.platform);
		}
	}

	public void Track(string name)
	{
		com.adjust.sdk.Adjust.trackEvent(new com.adjust.sdk.AdjustEvent(name));
	}

	public void TrackPurchase(double amount, string currencyCode)
	{
		// The purchase event token comes from AdjustAppConfig, so this requires an earlier Init
		// that found a config.
		com.adjust.sdk.AdjustEvent purchase = new com.adjust.sdk.AdjustEvent(this.AdjustAppConfig.purchase);
		purchase.setRevenue(amount, currencyCode);
		com.adjust.sdk.Adjust.trackEvent(purchase);
	}
}

/// <summary>
/// Logging-only implementation of the same interface; nothing is sent.
/// </summary>
public class DummyAdjustService : PearlsPeril.Shared.IAdjustService
{
	[Alsanor.MinMVC.Inject] public PearlsPeril.Logging.ILog log;

	public void Init()
	{
		log.Trace("Init");
	}

	public void Track(string name)
	{
		log.Trace("Track event: {0}", name);
	}

	public void TrackPurchase(double amount, string currencyCode)
	{
		// The first placeholder gets the literal "dummy_purchase_id", for example "Track purchase
		// event: dummy_purchase_id, currency: 4.99 EUR".
		string logMessage = string.Format("Track purchase event: {0}, currency: {1} {2}", "dummy_purchase_id", amount, currencyCode);
		log.Trace(logMessage);
	}

	/// <summary>
	/// Returns a new, default-filled config on every read, so changes to it are not kept.
	/// </summary>
	public PearlsPeril.Config.AdjustConfig.PlatformSpecificConfig AdjustAppConfig
	{
		get
		{
			return new PearlsPeril.Config.AdjustConfig.PlatformSpecificConfig();
		}
	}
}

namespace PearlsPeril
{
	namespace Shared
	{
		public class FacebookTrackingService : IFacebookTrackingService
		{
			[Alsanor.MinMVC.Inject]
			public TrackingService trackingService;

			[Alsanor.MinMVC.Inject]
			public GameState.IPlayerPrefsService playerPrefsService;

			[Alsanor.MinMVC.Inject]
			public Alsanor.Coroutines.IWooroutineRunner wooroutineRunner;

			[Alsanor.MinMVC.Inject]
			public PearlsPeril.Shared.FriendsService friendsService;

			/// <summary>
			/// Booleans are sent as 1 or 0; "userstate" is 1 when the stored Facebook auth already
			/// has an account.
			/// </summary>
			public void TrackLogin(string trackingId, bool grantedPermissionToPublish)
			{
				System.Collections.Generic.Dictionary<string, object> parameters = new System.Collections.Generic.Dictionary<string, object>();
				parameters["fb_publish"] = grantedPermissionToPublish ? 1 : 0;
				parameters["os"] = trackingId;
				parameters["userstate"] = playerPrefsService.FacebookAuth.hasAccount ? 1 : 0;
				trackingService.Track("fb_login__", parameters);
			}

			public void TrackOpenGraphStory(string path, System.Collections.Generic.Dictionary<string, object> parameters)
			{
				trackingService.Track(path, parameters);
			}

			/// <summary>
			/// Returns at once; the event is sent later, after the friend list has loaded in the
			/// coroutine.
			/// </summary>
			public void TrackInboxRequests(int coinsReceived, int energyReceived, int ticketsReceived)
			{
				wooroutineRunner.StartCoroutine(TrackInboxRequestsRoutine(coinsReceived, energyReceived, ticketsReceived));
			}

			private IEnumerator TrackInboxRequestsRoutine(int coinsReceived, int energyReceived, int ticketsReceived)
			{
				var backendFriendsRoutine = friendsService.GetBackendFriends();

				// Waits for the backend friend request to finish before ReturnValue is read.
				yield return backendFriendsRoutine;

				var backendFriends = backendFriendsRoutine.ReturnValue;

				var backendFriendsCount = backendFriends.Count;
				var activeFriendsCount = backendFriends.Count(f => f.IsActivePlayer);
				// Friends who are not active players count as passive; for example, 10 friends
				// with 3 active gives 7 passive.
				var passiveFriendsCount = backendFriendsCount - activeFriendsCount;

				System.Collections.Generic.Dictionary<string, object> parameters = new System.Collections.Generic.Dictionary<string, object>();

				parameters[PearlsPeril.Tracking.TrackingParameters.ACTIVE_PLAYERS_COUNT] = activeFriendsCount;
				parameters[PearlsPeril.Tracking.TrackingParameters.PASSIVE_PLAYERS_COUNT] = passiveFriendsCount;
				parameters[PearlsPeril.Tracking.TrackingParameters.FACEBOOK_FRIENDS_COUNT] = backendFriendsCount;
				parameters[PearlsPeril.Tracking.TrackingParameters.COINS_RECEIVED] = coinsReceived;
				parameters[PearlsPeril.Tracking.TrackingParameters.ENERGY_RECEIVED] = energyReceived;
				parameters[PearlsPeril.Tracking.TrackingParameters.TICKETS_RECEIVED] = ticketsReceived;
				trackingService.Track("inbox__", parameters);
			}

			public void TrackRequestSent(FacebookRequestService.RequestType type, Facebook.Unity.IAppRequestResult appRequestResult, List<Backend.FBBackendUser> backendUsers, Tracking.TrackingSource trackingSource, bool isSelectAllUsed)
			{
				// A null tracking source is reported as FROM_UNKOWN.
				trackingSource = trackingSource ?? Tracking.TrackingSource.FROM_UNKOWN;

				// A null recipient list becomes empty, giving "r" = "" and "rc" = 0; two
				// recipients "a" and "b" give "r" = "a,b" and "rc" = 2.
				var recipients = appRequestResult.To ?? new List<string>();

				Dictionary<string, object> parameters = new Dictionary<string, object>();
				parameters["fc"] = backendUsers.Count(friend => friend.IsActivePlayer);
				parameters["os"] = trackingSource.ToString();
				parameters["r"] = string.Join(",", recipients.ToArray());
				parameters["rc"] = recipients.Count();
				parameters["req"] = ExtractRequestId(appRequestResult);
				parameters["sa"] = isSelectAllUsed ? 1 : 0;
				parameters[Tracking.TrackingParameters.ST2] = type.ToString();
				trackingService.Track("ins__", parameters);
			}

			public void TrackRequestAccepted(MultiFriendSelector.InboxRequest inboxRequest)
			{
				Dictionary<string, object> parameters = new Dictionary<string, object>();
				parameters["r"] = inboxRequest.friend.id;
				PearlsPeril.Backend.FbAppRequest request = inboxRequest.request;
				// Only the part before the first underscore of the request id is sent.
				parameters["req"] = RemoveSenderIdFromRequestIdIfNessessary(request.id);
				parameters[Tracking.TrackingParameters.TYPE] = request.Type;
				trackingService.Track("inr__accept", parameters);
			}

			public void TrackRequestRejected(MultiFriendSelector.InboxRequest inboxRequest)
			{
				Dictionary<string, object> parameters = new Dictionary<string, object>();
				parameters["r"] = inboxRequest.friend.id;
				// The 'as' cast yields null for other request types.
				PearlsPeril.Backend.FbAppRequest request = inboxRequest.request as PearlsPeril.Backend.FbAppRequest;
				parameters["req"] = RemoveSenderIdFromRequestIdIfNessessary(request.id);
				parameters[Tracking.TrackingParameters.TYPE] = request.Type;
				trackingService.Track("inr__reject", parameters);
			}

			/// <summary>
			/// Falls back step by step: the stripped RequestID, then the "request" entry of the raw
			/// result, then "unavailable". The 'as string' yields null when that entry is not a
			/// string.
			/// </summary>
			private static string ExtractRequestId(Facebook.Unity.IAppRequestResult appRequestResult)
			{
				string requestId = RemoveSenderIdFromRequestIdIfNessessary(appRequestResult.RequestID);

				if (!requestId.IsNullOrEmpty())
					return requestId;

				if (appRequestResult.ResultDictionary.ContainsKey("request"))
				{
					requestId = appRequestResult.ResultDictionary["request"] as string;
				}
				else
				{
					requestId = "unavailable";
				}
				return requestId;
			}

			/// <summary>
			/// Keeps the text before the first underscore, so "123_456" gives "123" and "123" stays
			/// "123"; null or empty gives an empty string.
			/// </summary>
			private static string RemoveSenderIdFromRequestIdIfNessessary(string requestAndSenderId)
			{
				return !string.IsNullOrEmpty(requestAndSenderId) ? requestAndSenderId.Split('_').First() : string.Empty;
			}
		}

		/// <summary>
		/// Exposes the shared static session tracker of the tracking library as a parameter
		/// provider; it has no state of its own.
		/// </summary>
		public class SessionTracker : PearlsPeril.Shared.ISessionTracker
		{
			public SessionTracker()
			{
			}

			public Alsanor.Services.Tracking.Parameters.IParameterProvider SessionParameterProvider
			{
				get
				{
					return Alsanor.Services.Tracking.Tracking.sessionTracker;
				}
			}

			/// <summary>
			/// Intentionally empty; nothing needs setting up because the provider is static.
			/// </summary>
			public void Init()
			{
			}
		}
	}
}

namespace PearlsPeril
{
	namespace Tracking
	{
		/// <summary>
		/// Short parameter keys used in tracking dictionaries. Some keys share a value, for example
		/// "fc", "sa", "hc", "cid" and "score", so two such keys set in one dictionary end up in
		/// the same entry.
		/// </summary>
		public class TrackingParameters
		{

			public const string FACEBOOK_USER_ID = "s"; // please dont go on expanding that
			public const string GC_PLAYER_ID = "gcs";
			public const string GAME_USER_ID = "guid"; // the util id used to identify an user.
			public const string APPTIME = "at"; // application time in seconds
			public const string AGE_IN_GAME = "ag";
			public const string ENERGY = "e"; // amount of energy an user has
			public const string PRESTIGE_STATE = "pc"; // amount of prestige an user has
			public const string BADGES_STATE = "bc"; // amount of badges an user has
			public const string COINS = "cc"; // amount of coins an user has
			public const string CASH_COUNT = "cashct";
			public const string ACTIVITY_SEGMENT = "uas"; // activity segment an user belongs to
			public const string MAX_UNLOCKED_SCENE_ID = "msid"; // the maximum unlocked scene by the user
			public const string MAX_UNLOCKED_CHAPTER_ID = "mcid"; // the maximum unlocked chapter by the user
			public const string DEVICE_ACCOUNT_ID = "ppd";
			public const string UNLOCKED_REGIONS = "rec";
			public const string COMPASES_INVENTORY = "coc";
			public const string SESSION_COUNT = "sc";
			public const string RESET_PROGRESSION = "reset";
			public const string IS_BUYER = "b";
			public const string VERSION = "version";
			public const string GAME_LANGUAGE = "game_lng";

			// scene
			public const string SCENE_ID = "scid";
			public const string SCENE_NUMBER_BADGES = "sb"; // number of badges earned in current scene
			public const string SCENE_NUMBER_MASTERY = "sm"; //number of mastery verticles earned in current scene

			// daily puzzle
			public const string DAILY_PUZZLE_TIME = "puzzle_time"; // duration for solving a daily puzzle
			public const string DAILY_PUZZLE_DAY = "puzzle_day";

			//reward type
			public const string REWARD = "reward";
			public const string REWARD_AMOUNT = "reward_amount";

			//merge prestige
			public const string MERGE_PRESTIGE_FB = "fbp"; // amount of fb prestige merged
			public const string MERGE_PRESTIGE_DEVICE = "dp";

			//energy use
			public const string UNLIMITED_ENERGY_5 = "ue_5m";
			public const string UNLIMITED_ENERGY_10 = "ue_10m";
			public const string UNLIMITED_ENERGY_15 = "ue_15m";
			public const string UNLIMITED_ENERGY_60 = "ue_1h";

			// boosters
			public const string BOOSTER_COINS_10 = "tk_coins_10";
			public const string BOOSTER_COINS_20 = "tk_coins_20";
			public const string BOOSTER_COINS_30 = "tk_coins_30";
			public const string BOOSTER_MASTERY_10 = "tk_mastery_10";
			public const string BOOSTER_MASTERY_20 = "tk_mastery_20";
			public const string BOOSTER_MASTERY_30 = "tk_mastery_30";
			public const string BOOSTER_TREASURE_10 = "tk_treasure_10";
			public const string BOOSTER_TREASURE_20 = "tk_treasure_20";
			public const string BOOSTER_TREASURE_30 = "tk_treasure_30";
			public const string BOOSTER_ACTIVATION_TYPE = "boosty";
			public const string BOOSTER_ACTIVATION_DURATION_IN_MINUTES = "boostu";

			// requests
			public const string NUMBER_OF_ACTIVE_FRIENDS = "fc";
			public const string RECIPIENTS_IDS = "r";
			public const string NUMBER_OF_RECIPIENTS = "rc";
			public const string FACEBOOK_REQUEST_ID = "req";
			public const string REQUEST_ORIGIN_SCREEN = "os";
			public const string IS_SELECT_ALL_USED = "sa";

			/// <summary>
			/// These are mutable static fields rather than compile-time constants, so unlike the
			/// const keys above they cannot appear in switch case labels or attribute arguments.
			/// </summary>
			public static string CATEGORY = "cat";
			public static string CURRENCY = "currency";
			public static string TYPE = "type";
			public static string TYPE2 = "type2";
			public static string TYPE3 = "type3";
			public static string TYPE4 = "type4";
			public static string PRICE = "price";
			public static string DISCOUNT = "discount";
			public static string DESCRIPTION = "desc";
			public static string GIFT_ID = "gift_id"; // identify the target of a gift
			public static string SUBTYPE = "subtype";
			public static string ST1 = "st1";
			public static string ST2 = "st2";
			public static string ST3 = "st3";
			public static string ITEM_ID = "item_id";
			public static string ITEM_PRESTIGE = "ipr";
			public static string SOURCE = "source";
			public static string ITEM = "item";
			public static string BUNDLE_ID = "q";

			public static string TIMER_VALUE = "tv"; // current value of a timer

			//tournament scoring
			public static string TOURNAMENT_FRIENDS_PLAYING = "fpl";
			public static string TOURNAMENT_PLACEMENT = "place";
			public static string TOURNAMENT_PLAYED_ROUNDS = "pr";

			public static string TOURNAMENT_ID = "tmid";
			public static string TOURNAMENT_CHAPTER_ID = "cid";
			public static string TOURNAMENT_HIGHSCORE = "hs";
			public static string TOURNAMENT_SCORE = "score";
			public static string TOURNAMENT_ACCURACY_SCORE = "sa";
			public static string TOURNAMENT_HINT_SCORE = "sh";
			public static string TOURNAMENT_ITEM_SCORE = "si";
			public static string TOURNAMENT_COMPLETION_SCORE = "tsc";
			public static string TOURNAMENT_TIME_SCORE = "tst";
			public static string TOURNAMENT_FOUND_ITEMS_COUNT = "ic";
			public static string TOURNAMENT_HINTS_USED_COUNT = "hc";
			public static string TOURNAMENT_SCORING_DIFFICULTY_ID = "pid";

			// ads origin placement
			public static string ADS_ORIGIN = "orgn";

			// scene played
			public static string COL = "col";
			public static string CM = "cm";
			public static string CR = "cr";
			public static string STC = "stc";
			public static string SCENE_IS_HEX_PUZZLE = "h";
			public static string IS_REPLAY = "rp";
			public static string CLUES_FOUND = "clue";
			public static string HINTS_USED = "hc";
			public static string AUTOMATED_HINTS_USED = "ahc";
			public static string OLD_HIGHSCORE = "ohs";
			public static string SCENE_BADGES_AFTER = "sbe";
			public static string SCENE_BADGES_BEFORE = "sbs";
			public static string SCENE_SCORE_EARNED = "score";
			public static string SCENE_BASE_SCORE_EARNED = "base_score";
			public static string SCENE_PLAY_DURATION = "t";
			public static string SCENE_COINS_EARNED = "coins";
			public static string SCENE_SKIPPED = "skip";
			public static string ACTIVE_BOOSTER_TOKEN = "tk";
			public static string TILES_BLOCKED = "tiles_bl";
			public static string TILES_UNLOCKED = "tiles_ct";
			public static string MAGIC_8_BALL_ENERGY = "m8b_energy";
			public static string AUTOMATED_HINTS_ENABLED = "aha";

			// achievements
			public static string ACHIEVEMENT_ID = "achid";
			public static string ACHIEVEMENT_CASH = "cash";
			public static string ACHIEVEMENT_UNCLAIMED_COUNT = "achct";

			public static string BUILDING_STEP = "step";
			public static string BUILDING_ID = "type";
			public static string BUILDING_CATEGORY = "type3";

			public static string CHAPTER_ID = "cid";
			public static string EVENT_ID = "event_id";
			public static string EVENT_REWARD_NAME = "r";
			public static string EVENT_REWARD_AMOUNT = "q";
			public static string EVENT_MILESTONE = "milestone";

			public static string REASON = "reason";
			public static string ENERGY_PACK = "energy";


			// inbox tracking
			public static string ACTIVE_PLAYERS_COUNT = "pa";
			public static string PASSIVE_PLAYERS_COUNT = "pp";
			public static string FACEBOOK_FRIENDS_COUNT = "fc";
			public static string COINS_RECEIVED = "coins";
			public static string ENERGY_RECEIVED = "energy";
			public static string TICKETS_RECEIVED = "tickets";

			// Open Graph Tracking
			public static string NOTIFICATION_ID = "notifid";
			public static string NOTIFICATION_SECONDS_UNTIL_CLICK = "dtime";
			public static string NOTIFICATION_SECONDS_SINCE_LAST_SESSION = "offtime";
			public static string OG_ACTION = "og_action";
			public static string OG_OBJECT = "og_object";
			public static string OG_CHAPTER_ID = "chapter_id";
			public static string OG_FAMILY_ID = "fid";
			public static string OG_STORY_ID = "ogid";
			public static string OG_SCENE_ID = "scene_id";
			public static string OG_CLUE_ID = "clue";


			// adventure club
			public const string ADVENTURE_CLUB_ID = "fid";
			public const string ADVENTURE_CLUB_MEMBERSHIP_MODE = "mbr";
			public const string ADVENTURE_CLUB_MEMBERS_COUNT = "mct";
			public const string ADVENTURE_CLUB_SCENES_PLAYED_PER_DAY = "sct";
			public const string ADVENTURE_CLUB_REQUEST_ID = "req";
			public const string ADVENTURE_CLUB_RESPONDER_USER_ID = "r";
			public const string ADVENTURE_CLUB_AFFECTED_MEMBER_USER_ID = "mmid";
			public const string ADVENTURE_CLUB_CHALLENGE_ID = "chid";

			public const string ADVENTURE_CLUB_TLQ_TASK_ACTION = "task";
			public const string ADVENTURE_CLUB_TLQ_TASK_GOAL = "task_ct";
			public const string ADVENTURE_CLUB_TLQ_TASK_POINTS = "pts";

			//helpshift
			public const string HELPSHIFT_MESSAGE_COUNT = "newsct";
		}
	}
}
