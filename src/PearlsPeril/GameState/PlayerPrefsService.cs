/*
 * Holds the game's persisted preferences and login credentials on top of Unity PlayerPrefs. On
 * construction the service loads two auth records, picks the Facebook one when it has an account
 * and the device one otherwise, and loads the PlayerPrefsData stored under that account's user id.
 * Callers change Data through Save or ImportData, and WriteData serializes it back only while an
 * account exists. All storage goes through the static PPrefs helper, which stores objects as JSON
 * strings and batches disk saves: an unforced write reaches disk only once 120 seconds have passed
 * since the last save. The remaining classes are the serializable shape of that data.
 */
using System;
using System.Collections.Generic;
using PearlsPeril.BoosterTokens;
using PearlsPeril.Shared;
using PearlsPeril.XPromo;
using UnityEngine;
using Newtonsoft.Json;
using Alsanor.Services.ErrorAnalytics;

namespace PearlsPeril.GameState
{
    public class PlayerPrefsService : Alsanor.UnityFramework.AService, IPlayerPrefsService
    {
        /// <summary>
        /// REMOVE_USER and CLEAR_CACHE are one-shot flags read as ints by
        /// ProcessPreferencePaneData. A flag is acted on only when its key holds 1, and handling it
        /// resets the key to 0.
        /// </summary>
        public const string IGNORE_KEYCHAIN = "ignore_keychain";
        public const string REMOVE_USER = "remove_user";
        public const string CLEAR_CACHE = "clear_cache";
        public const string PREVENT_APA_CALL = "prevent_apa_call";

        /// <summary>
        /// The value is stored as a string holding DateTime.ToBinary, because PlayerPrefs offers
        /// only int, float and string setters.
        /// </summary>
        private const string LAST_MANAGED_CRASH_KEY = "last_managed_crash_time";

        private const string OPEN_SESSION_MARKER = "open_session_marker";

        /// <summary>
        /// Order matters here. Both auth records must exist before Auth is evaluated, and Data is
        /// then chosen by the selected account. The pane flags run last, so CLEAR_CACHE can wipe
        /// what was just written.
        /// </summary>
        public PlayerPrefsService()
        {
            DeviceAuth = InitAuth<DeviceAuthData>("auth");
            FacebookAuth = InitAuth<FacebookAuthData>("fb-cache");

            // Data is loaded only when there is an account and a value stored under its user id.
            // Otherwise a fresh PlayerPrefsData at dataVersion 0 is used.
            var hasUser = Auth.hasAccount && PPrefs.HasKey(Auth.userId);
            Data = hasUser ? PPrefs.GetObject<PlayerPrefsData>(Auth.userId) : new PlayerPrefsData();

            // Persists the loaded or fresh data, only when an account exists, before the pane
            // flags are processed.
            WriteData(true);
            ProcessPreferencePaneData();
        }

        public IAuthData DeviceAuth { get; private set; }
        public IAuthData FacebookAuth { get; private set; }
        public PlayerPrefsData Data { get; private set; }

        public IAuthData Auth
        {
            // Facebook takes precedence, so with both accounts present Data is keyed by the
            // Facebook user id.
            get { return FacebookAuth.hasAccount ? FacebookAuth : DeviceAuth; }
        }

        public static bool OpenSessionMarker
        {
            // A missing key reads as 0 through PlayerPrefs.GetInt, so the marker is false until
            // set. Every set is flushed at once.
            get { return PPrefs.GetValue<int>(OPEN_SESSION_MARKER) == 1; }
            set { PPrefs.SetValue(OPEN_SESSION_MARKER, value ? 1 : 0, true); }
        }

        public static DateTime LastManagedCrash
        {
            get
            {
                // Without the key, MinValue is returned. A stored string that is not a number
                // makes Convert.ToInt64 throw.
                if (PPrefs.HasKey(LAST_MANAGED_CRASH_KEY))
                {
                    var ticks = Convert.ToInt64(PPrefs.GetValue<string>(LAST_MANAGED_CRASH_KEY));
                    return DateTime.FromBinary(ticks);
                }

                return DateTime.MinValue;
            }
            set { PPrefs.SetValue(LAST_MANAGED_CRASH_KEY, value.ToBinary().ToString(), true); }
        }

        /**
         * Checks on every launch
         * 
         * Returns if the facebook stored credentials should be forced to be cleaned and try to reauth next time.
         **/
        public bool ProcessPreferencePaneData()
        {
            // REMOVE_USER is handled before CLEAR_CACHE. When both flags are set, the Facebook
            // reset happens first, and the cache clear then wipes everything except the 'auth'
            // string, including the IGNORE_KEYCHAIN value just set.
            var shouldForceReauth = false;

            // Reset for a clean upcommings signup 
            if (HandleFlag(REMOVE_USER))
            {
                shouldForceReauth = true;

                // clean
                PPrefs.DeleteKey("fb-cache");

                // we dont want the keyhcain to autologin the user
                PPrefs.SetValue(IGNORE_KEYCHAIN, 1, true);

                // always reset the whole facebook auth data
                UpdateAuth(FacebookAuth, null, null);
            }

            if (HandleFlag(CLEAR_CACHE))
            {
                // Only the device auth string under 'auth' survives DeleteAll. Data in memory is
                // untouched, so the next WriteData stores it again under the user id.
                var lastAuthData = PPrefs.GetValue<string>("auth");
                PPrefs.DeleteAll(true);
                Caching.ClearCache();
                PPrefs.SetValue("auth", lastAuthData, true);
            }

            return shouldForceReauth;
        }

        /// <summary>
        /// Both ids are overwritten, null included, and the record is saved and flushed right away.
        /// </summary>
        public void UpdateAuth(IAuthData authData, string userId, string tokenId)
        {
            authData.userId = userId;
            authData.tokenId = tokenId;
            WriteAuth(authData);
        }

        /// <summary>
        /// With no argument, the currently selected Auth is cleared. Only userId is reset while
        /// tokenId stays, and the stored key is deleted with a flush.
        /// </summary>
        public void DeleteAuth(IAuthData auth = null)
        {
            auth = auth ?? Auth;
            
            if(auth != null)
            {
                auth.userId = null;
                PPrefs.DeleteKey(auth.prefKey);
            }
        }

        /// <summary>
        /// Lets callers change Data in place and then persist it. Without forceFlush, the disk save
        /// waits for the 120-second window in PPrefs.
        /// </summary>
        public void Save(Action<PlayerPrefsData> handler, bool forceFlush = false)
        {
            handler(Data);
            WriteData(forceFlush);
        }

        /// <summary>
        /// Replaces Data wholesale with the parsed JSON and forces a save. No migration step runs
        /// on the imported data here.
        /// </summary>
        public void ImportData(string json)
        {
            Data = PPAdapters.Json.ToObject<PlayerPrefsData>(json);
            WriteData(true);
        }

        /// <summary>
        /// Without an account, nothing is written or flushed, so changes to Data stay in memory
        /// only. With an account, the modification time is stamped and Data is stored as JSON under
        /// the user id.
        /// </summary>
        public void WriteData(bool forceFlush = true)
        {
            // critical case, dont save on backend login
            if (Auth.hasAccount)
            {
                Data.metaData.lastModificationTime = PPAdapters.Time.GetUtcNow();
                PPrefs.SetObject(Auth.userId, Data, forceFlush);
            }
        }

        public void WillBecomeInactive()
        {
            // Forces the save before the error-analytics breadcrumb is recorded.
            WriteData(true);
            ErrorAnalytics.AddBreadcrumb("[Serializing] cache objects DONE.");
        }

        private static bool HandleFlag(string name)
        {
            // A flag fires only when the key exists and holds 1. It is then reset to 0 and
            // flushed, so it fires once.
            var hasKey = PPrefs.HasKey(name);
            var isEnabled = PPrefs.GetValue<int>(name) == 1;
            var result = hasKey && isEnabled;

            if (result)
            {
                PPrefs.SetValue(name, 0, true);
            }

            return result;
        }

        /// <summary>
        /// Returns the stored record, or a fresh T when nothing is stored. A fresh record is
        /// written at once under its own prefKey, so the stored record exists from then on.
        /// </summary>
        private static IAuthData InitAuth<T>(string key) where T : IAuthData, new()
        {
            var hasAuth = PPrefs.HasKey(key); 
            var authData = PPrefs.GetObject<T>(key);

            if (!hasAuth)
            {
                WriteAuth(authData);
            }

            return authData;
        }

        private static void WriteAuth(IAuthData authData)
        {
            PPrefs.SetObject(authData.prefKey, authData, true); // always flash here, since its pretty deep in all data we have, so it wont be broken
        }
    }

    /// <summary>
    /// Each account gets one JSON object of this type. The field defaults are what a new player
    /// gets, and what fields missing from stored JSON keep.
    /// </summary>
    [Serializable]
    public class PlayerPrefsData
    {
        /// <summary>
        /// This is the index of the next migration step in MigratePlayerPrefs; 0 means no step has
        /// run.
        /// </summary>
        public int dataVersion = 0;
        public bool hasDeviceProgress = false;
        public bool hasSeenImparity = false;

        // rumble related
        public int deviceUserPrestige = 0;
        public bool playedChapterZero = false;
        public string platformLoginSave = null;
        public bool hasGameServiceLoginFailed = false;

        public int lastSessionDuration = 0; //in seconds
        public DateTime lastSessionStartDate = DateTime.MinValue;
        public DateTime lastSessionEndDate = DateTime.MinValue;

        public VideoAdsInfo videoAds = new VideoAdsInfo();
        public InterstitialsInfo interstitials = new InterstitialsInfo();
        public RatingFilterInfo ratingFilterInfo = new RatingFilterInfo();
        public SettingsData settings = new SettingsData();
        public GraphicsInfo graphics = new GraphicsInfo();
        public SeasonalItemsInfo seasonalItemsInfo = new SeasonalItemsInfo();
        public ShopUnlockData shopUnlock = new ShopUnlockData();
        public PlayerData playerData = new PlayerData();
        public SpeedupOfferInfo speedUpOfferInfo = new SpeedupOfferInfo();

        public CollectionsInfo collectionsInfo = new CollectionsInfo();
        public DebugInfo debugInfo = new DebugInfo();
        public GiftLinksInfo giftLinksInfo = new GiftLinksInfo();
        public TeasersInfo teasersInfo = new TeasersInfo();
        public NotificationInfo notificationInfo = new NotificationInfo();
        public AdventureClubsInfo adventureClubsInfo = new AdventureClubsInfo();
        public WhatsNewPopupInfo whatsNewPopupInfo = new WhatsNewPopupInfo();
        public Dictionary<XPromoId, XPromoInfo> xpromoInfos = new Dictionary<XPromoId, XPromoInfo>();
        public PlayerPrefsMetaData metaData = new PlayerPrefsMetaData();

        public RewardedIsoItemsData rewardedIsoItemsData = new RewardedIsoItemsData();
    }

    [Serializable]
    public class GraphicsInfo
    {
        public GraphicsQuality cloudsQuality = GraphicsQuality.High;
        public GraphicsQuality waterQuality = GraphicsQuality.High;
    }

	[Serializable]
	public class PlayerPrefsMetaData
	{
		public DateTime lastModificationTime = DateTime.MinValue;
	}

    [Serializable]
    public class NotificationInfo
    {
        public NotificationOption options = NotificationOption.All;
    }

    [Serializable]
    public class GiftLinksInfo
    {
        public string activeGiftLink;
    }

    [Serializable]
    public class VideoAdsInfo
    {
        public bool hasSeenAdsIntro = false;

        // BT 3star special
        public int boosterTokenLastOfferedVideoAd = 0;
        public int boosterTokenOfferedVideoAdCount = 0;
    }

    [Serializable]
    public class InterstitialsInfo
    {
        public int lastSeenInterstitial = 0;
        public int interstitialsShownCount = 0;
    }

    [Serializable]
    public class RatingFilterInfo
    {
        public int index = 0;
        public bool stopAsking = false;
        public bool forceTriggerForOldUser = false;
        public bool likesGame = false;
        public bool showNativeRating = false;
    }

    [Serializable]
    public class SettingsData
    {
        public int userSelectedLanguage = 0;
        public float zoomFactor = 0.5f;
        public bool sfxOn = true;
        public bool musicOn = true;
        public bool themeFxOn = true;
        public bool automatedHintsOn = true;
    }

    [Serializable]
    public class SeasonalItemsInfo
    {
        /// <summary>
        /// IsPending turns true 6 hours after lastShownDate, e.g. shown at 12:00 UTC it is pending
        /// again from 18:00. The MinValue default counts as pending, and [JsonIgnore] keeps this
        /// computed value out of the stored JSON.
        /// </summary>
        private const int intervalInHours = 6;

        public DateTime lastShownDate = DateTime.MinValue;

        [JsonIgnore]
        public bool IsPending
        {
            get { return PPAdapters.Time.UtcNow >= lastShownDate.AddHours(intervalInHours); }
        }
    }

    [Serializable]
    public class ShopUnlockData
    {
        public List<int> newIds = new List<int>();
        public int lastBadgeCount = -1;
    }

    [Serializable]
    public class RewardedIsoItemsData
    {
        public List<string> rewarableIds = new List<string>();
    }

    [Serializable]
    public class PlayerData
    {
        public bool resetPopupSeen = false;
        public bool hasSeenFacebookLoginPopup = false;
        public bool hasDeclinedFacebookPublishPermissions = false;
        public DateTime nextEnergyPurposePackOffer = DateTime.MinValue;
        public int timesCanceledEnergyPurposePackOffer = 0;
        public Dictionary<string, bool> rewardedIsoItemsPopupSeen = new Dictionary<string, bool>();
        public Dictionary<string, DateTime> timeLimitedOffers = new Dictionary<string, DateTime>();
    }

    [Serializable]
    public class AdventureClubsInfo
    {
        public int lastSeenAdventureClubsProgress = 0;
        public int tlqTutorialCompletedAt = 0;
        public int prequestTutorialCompletedAt = 0;
        public int lastSeenJoinClubPopup = 0;
    }

    [Serializable]
    public class SpeedupOfferInfo
    {
        public int numTimesRefused = 0;
        public DateTime nextOfferTime = DateTime.MinValue;
    }

    [Serializable]
    public class CollectionsInfo
    {
        public bool hasSeenCollectionsIntro;
        public List<string> requestedItems = new List<string>();
    }

    [Serializable]
    public class TeasersInfo
    {
        public Dictionary<string, bool> seenTeasers = new Dictionary<string, bool>();

        public void MarkTeaserAsSeen(string teaserId)
        {
            // The indexer overwrites, so marking the same teaser twice leaves one true entry.
            seenTeasers[teaserId] = true;
        }

        public bool HasSeenTeaser(string teaserId)
        {
            bool seen;
            // TryGetValue leaves seen false for unknown ids, so never-recorded teasers read as
            // unseen.
            seenTeasers.TryGetValue(teaserId, out seen);

            return seen;
        }
    }

    [Serializable]
    public class DebugInfo
    {
        public Dictionary<string, string> abtests = new Dictionary<string, string>();
    }

    [Serializable]
    public class WhatsNewPopupInfo
    {
        public Dictionary<string, LastShownEventData> lastShownData = new Dictionary<string, LastShownEventData>();

        public class LastShownEventData
        {
            public int timesShown = 0;
            public DateTime lastShownAt = new DateTime();
        }
    }

    [Serializable]
    public class XPromoInfo
    {
		public DateTime openedAt = new DateTime();
    }

    // JSON wrapped Unity PlayerPrefs
    public static class PPrefs
    {
        /// <summary>
        /// This field is set when the type is initialized, so an unforced write within 120 seconds
        /// of that is not saved to disk.
        /// </summary>
        static DateTime _lastWriteTime = DateTime.Now;
        const int FLUSH_DATA_AFTER_SECONDS = 120;


        public static void SetValue(string key, object obj, bool forceFlush = false)
        {
            // Only int, float and string are accepted. Anything else throws, and a null obj throws
            // as well, through obj.GetType().
            if (obj is int)
                PlayerPrefs.SetInt(key, (int)obj);
            else if (obj is float)
                PlayerPrefs.SetFloat(key, (float)obj);
            else if (obj is string)
                PlayerPrefs.SetString(key, (string)obj);
            else
                throw new Exception("unsupported type: " + obj.GetType());

            Flush(forceFlush);
        }

        public static void SetObject(string key, object obj, bool forceFlush = false)
        {
            // Objects become JSON strings under the key; GetObject reads them back.
            var json = PPAdapters.Json.ToJson(obj);
            PlayerPrefs.SetString(key, json);

            Flush(forceFlush);
        }

        public static bool HasKey(string key)
        {
            return PlayerPrefs.HasKey(key);
        }

        public static void DeleteKey(string key, bool forceFlush = true)
        {
            // A missing key is a no-op and triggers no flush.
            if (HasKey(key))
            {
                PlayerPrefs.DeleteKey(key);
                Flush(forceFlush);
            }
        }

        public static void DeleteAll(bool forceFlush = true)
        {
            PlayerPrefs.DeleteAll();
            Flush(forceFlush);
        }

        public static T GetValue<T>(string key)
        {
            T result;
            Type t = typeof(T);
            // Dispatches on T: int and float use their typed getters, and anything else reads a
            // string. T must therefore be a type a string can be cast to.
            if (typeof(int).IsAssignableFrom(t))
            {
                result = (T)(object)PlayerPrefs.GetInt(key);
            }
            else if (typeof(float).IsAssignableFrom(t))
            {
                result = (T)(object)PlayerPrefs.GetFloat(key);
            }
            else
            {
                result = (T)(object)PlayerPrefs.GetString(key);
            }

            return result;
        }

        public static T GetObject<T>(string key) where T : new()
        {
            var value = PlayerPrefs.GetString(key);
            // When value.IsNullOrEmpty() holds, a new T is returned instead of parsing.
            T result = value.IsNullOrEmpty() ? new T() : PPAdapters.Json.ToObject<T>(value);

            return result;
        }

        static void Flush(bool forceFlush)
        {
            // Example: after a save at 0 s, an unforced write at 90 s stays in memory only. One at
            // 121 s saves and restarts the window, and that unsaved earlier write reaches disk
            // with it.
            forceFlush = forceFlush || (DateTime.Now.Subtract(_lastWriteTime)).TotalSeconds > FLUSH_DATA_AFTER_SECONDS;

            if (forceFlush)
            {
                _lastWriteTime = DateTime.Now;
                PlayerPrefs.Save();
            }
        }

    }
}
