/*
 * Upgrades stored player preferences to the current layout by running numbered migration steps,
 * then writes the result once. MigrateOldData treats PlayerPrefsData.dataVersion as the index of
 * the next step to run. Each step lifts the data by exactly one version, so the loop picks up
 * wherever a player's stored data left off. The first step copies loose PlayerPrefs keys and old
 * JSON objects into fields of the shared playerPrefs.Data, and deletes each key after reading it,
 * so a key is migrated at most once. Deletes are not flushed one by one; the final WriteData call
 * does the saving. DebugKeychain is a separate helper that logs the keychain credentials and then
 * deletes the device account.
 */
using System;
using System.Collections.Generic;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using PearlsPeril.XPromo;
using Newtonsoft.Json;
using Alsanor.MinMVC;

namespace PearlsPeril.GameState
{
    public class MigratePlayerPrefs
    {
        /// <summary>
        /// These are set through [Inject]. MigrateOldData and DebugKeychain use them without null
        /// checks, so injection must happen before either is called.
        /// </summary>
        [Inject]
        public IPlayerPrefsService playerPrefs;
        [Inject]
        public PearlsPeril.Environment.IEnvironment env;
        [Inject]
        public PearlsPeril.Logging.ILog log;

        public void MigrateOldData()
        {
            // current version is stored in data
            var migrations = new List<Action>()
            {
                MigrateTo_1,
                MigrateTo_2,
                MigrateTo_3
            };

            var didMigrate = false;
            var data = playerPrefs.Data;
            // Example: stored dataVersion 1 runs MigrateTo_2 then MigrateTo_3 and stops at 3. A
            // fresh PlayerPrefsData at 0 runs all three, and data already at 3 runs nothing.
            while (data.dataVersion < migrations.Count)
            {
                migrations[data.dataVersion].Invoke();
                didMigrate = true;
                // The version is advanced only after a step returns. A throwing step propagates
                // with dataVersion still pointing at it.
                data.dataVersion++;
            }

            // When nothing ran, the write is skipped, so unchanged prefs are not rewritten. When
            // something ran, WriteData flushes by default, which also saves the key deletions made
            // with forceFlush false, provided an account exists.
            if (didMigrate)
            {
                playerPrefs.WriteData();
            }
        }

        public void DebugKeychain()
        {
            // The credential is expected as user and token separated by ':'. A user starting with
            // '~' is logged as a device account. The token is masked as one '*' per character,
            // e.g. 'abcd' is logged as '****'.
            string cred = GZKeychainUnityBridge.GetKeychainCredentials(env.Config.sbsEnvironment);
            if (cred != null)
            {
                var split = cred.Split(':');
                string user = split[0];
                string token = split[1];
                bool isDeviceAccount = user.Substring(0, 1) == "~";
                log.Info("user:{0}, token:{1}, hasKeychainDeviceAccount:{2}", user, new string('*', token.Length), isDeviceAccount);
                log.Info("keychain service: {0}", GZKeychainUnityBridge.GetService(env.Config.sbsEnvironment));

                if (user != null)
                {
                    // This deletes the stored device account. The read that follows logs the user
                    // part of whatever credential is left, or null.
                    bool s = GZKeychainUnityBridge.DeleteDeviceAccount(env.Config.sbsEnvironment);
                    log.Info("deleted account succefully? {0}", s);
                    var remaining = GZKeychainUnityBridge.GetKeychainCredentials(env.Config.sbsEnvironment);
                    log.Info("keychain account: {0}", remaining != null ? remaining.Split(':')[0] : null);
                }
            }
            else
            {
                log.Info("No keychain account available");
            }
        }


        // migrates the old api to the new api
        // check if the value exists
        // migrate the value
        // then remove the key from PPrefs
        private void MigrateTo_1()
        {
            // All handlers below write into this one shared instance, which MigrateOldData
            // persists afterwards.
            var data = playerPrefs.Data;

            // bools but where migrated to ints
            MigrateIntToBool("HAS_DEVICE_PROGRESS", ref data.hasDeviceProgress);
            MigrateIntToBool("has_seen_imparity", ref data.hasSeenImparity);
            MigrateIntToBool("PLAYED_CHAPTER_ZERO", ref data.playedChapterZero);
            MigrateIntToBool("DONT_START_GAME_AUTH", ref data.hasGameServiceLoginFailed);

            // simple types
            Migrate("DEVICE_USER_PRESTIGE", ref data.deviceUserPrestige);
            Migrate("PLATFORM_LOGIN_SAVE", ref data.platformLoginSave);

            // objects
            var userHashKey = playerPrefs.Auth.userId + "|";

            // Per-user keys are prefixed with the current account id and '|', e.g. user id 'u42'
            // reads 'u42|RatingFilterInfo'. The settings, shop unlock and speed-up keys are
            // global.
            MigrateObject<RatingFilterInfo_M1>(userHashKey + RatingFilterInfo_M1.NAME, (oldData) =>
            {
                // Each handler reuses the existing sub-object, or creates one when it is null. It
                // then copies only the fields the old type carried, so newer fields keep their
                // current values.
                var info = data.ratingFilterInfo = data.ratingFilterInfo ?? new RatingFilterInfo();
                info.index = oldData.index;
                info.stopAsking = oldData.stopAsking;
                info.forceTriggerForOldUser = oldData.forceTriggerForOldUser;
            });

            MigrateObject<SeasonalItemsInfo_M1>(userHashKey + SeasonalItemsInfo_M1.NAME, (oldData) =>
            {
                var info = data.seasonalItemsInfo = data.seasonalItemsInfo ?? new SeasonalItemsInfo();
                info.lastShownDate = oldData.lastShownDate;
            });

            MigrateObject<SettingsData_M1>(SettingsData_M1.NAME, (oldData) =>
            {
                // Zoom example: the old default 400 becomes 400 / 800 = 0.5. A stored 1200 would
                // give 1.5 and is capped to 1; the value is only capped from above.
                var info = data.settings = data.settings ?? new SettingsData();
                info.musicOn = oldData.musicOn;
                info.sfxOn = oldData.sfxOn;
                // The old scale has its default at 400, the new one at 0.5 within 0 to 1.
                info.zoomFactor = Math.Min(1f, oldData.zoomFactor / 800f);
            });

            MigrateObject<ShopUnlockData_M1>(ShopUnlockData_M1.NAME, (oldData) =>
            {
                var info = data.shopUnlock = data.shopUnlock ?? new ShopUnlockData();
                info.lastBadgeCount = oldData.lastBadgeCount;
                info.newIds = oldData.newIds;
            });

            MigrateObject<PlayerData_M1>(userHashKey + PlayerData_M1.NAME, (oldData) =>
            {
                var info = data.playerData = data.playerData ?? new PlayerData();
                info.resetPopupSeen = oldData.resetPopupSeen;
                info.hasSeenFacebookLoginPopup = oldData.hasSeenFacebookLoginPopup;
                info.hasDeclinedFacebookPublishPermissions = oldData.hasDeclinedFacebookPublishPermissions;
                info.rewardedIsoItemsPopupSeen = oldData.rewardedIsoItemsPopupSeen;
                info.nextEnergyPurposePackOffer = oldData.nextEnergyPurposePackOffer;
                info.timesCanceledEnergyPurposePackOffer = oldData.timesCanceledEnergyPurposePackOffer;
                info.timeLimitedOffers = oldData.timeLimitedOffers;
            });

            MigrateObject<SpeedupOfferInfo_M1>(SpeedupOfferInfo_M1.NAME, (oldData) =>
            {
                var info = data.speedUpOfferInfo = data.speedUpOfferInfo ?? new SpeedupOfferInfo();
                info.nextOfferTime = oldData.nextOfferTime;
                info.numTimesRefused = oldData.numTimesRefused;
            });
        }

        /// <summary>
        /// These two steps have empty bodies, so running them only advances dataVersion.
        /// </summary>
        private void MigrateTo_2() { }
        private void MigrateTo_3() { }

        /**
        * migrates existing keys which are old prefs and where migrated to int values
        **/
        private void MigrateExistingKey(string key, ref bool value)
        {
            // Presence alone decides the result: value becomes true if the key exists. The key is
            // then removed without a flush.
            value = PPrefs.HasKey(key);
            if (value)
            {
                PPrefs.DeleteKey(key, false);
            }
        }

        /// <summary>
        /// The key is read as a JSON string and deserialized into the old type T. An absent key
        /// skips the handler and leaves the target data untouched.
        /// </summary>
        private void MigrateObject<T>(string key, Action<T> handler)
        {
            if (PPrefs.HasKey(key))
            {
                var content = PPrefs.GetValue<string>(key);
                var model = PPAdapters.Json.ToObject<T>(content);

                // The key is deleted only after the handler returns, so a handler that throws
                // leaves the key in place.
                handler(model);

                PPrefs.DeleteKey(key, false);
            }
        }

        // have to use ref here since null == 0 and you cant overwrite something with a primitive type
        // having concretes here instead generices will only produce boxing/unboxing as int,bool and float are structs
        private bool Migrate<T>(string key, ref T target)
        {
            // Returns whether the key existed. Only in that case is target overwritten and the key
            // deleted without a flush.
            bool has = PPrefs.HasKey(key);
            if (has)
            {
                target = PPrefs.GetValue<T>(key);
                PPrefs.DeleteKey(key, false);
            }
            return has;
        }

        /// <summary>
        /// Example: a stored 1 or 5 gives true, and 0 or a negative value gives false. An absent
        /// key leaves value unchanged.
        /// </summary>
        private void MigrateIntToBool(string key, ref bool value)
        {
            int current = 0;
            if (Migrate<int>(key, ref current))
            {
                value = current > 0;
            }
        }
    }

    // add old data types here, which are not documented on a "current" source file
    // NAME must exist on each DTO

    class RatingFilterInfo_M1
    {
        /// <summary>
        /// Field defaults in these old types apply when the stored JSON lacks that field, e.g.
        /// index stays -1.
        /// </summary>
        [JsonIgnore]
        public const string NAME = "RatingFilterInfo";
        public bool stopAsking;
        public bool forceTriggerForOldUser;
        public int index = -1;
    }

    class SeasonalItemsInfo_M1
    {
        [JsonIgnore]
        public const string NAME = "SeasonalItemsInfo";
        public DateTime lastShownDate = DateTime.MinValue;
    }

    class SettingsData_M1
    {
        [JsonIgnore]
        public const string NAME = "settings";
        /// <summary>
        /// Old layouts used a different zoom scale (default 400) from SettingsData (default 0.5).
        /// MigrateTo_1 converts the value to the new scale.
        /// </summary>
        public float zoomFactor = 400f;
        public bool sfxOn = true;
        public bool musicOn = true;
    }

    class ShopUnlockData_M1
    {
        /// <summary>
        /// The key is the literal 'shopUnlockService', not the type name. It must match the key
        /// under which the JSON was stored.
        /// </summary>
        [JsonIgnore]
        public const string NAME = "shopUnlockService";
        public List<int> newIds = new List<int>();
        public int lastBadgeCount = -1;
    }

    class PlayerData_M1
    {
        [JsonIgnore]
        public const string NAME = "PlayerData";
        public bool resetPopupSeen = false;
        public bool hasSeenFacebookLoginPopup = false;
        public bool hasDeclinedFacebookPublishPermissions = false;
        public Dictionary<string, bool> rewardedIsoItemsPopupSeen = new Dictionary<string, bool>();
        public DateTime nextEnergyPurposePackOffer = DateTime.MinValue;
        public int timesCanceledEnergyPurposePackOffer = 0;
        public Dictionary<string, DateTime> timeLimitedOffers = new Dictionary<string, DateTime>();
    }


    class SpeedupOfferInfo_M1
    {
        [JsonIgnore]
        public const string NAME = "SpeedupOfferInfo";
        public int numTimesRefused = 0;
        public DateTime nextOfferTime = DateTime.MinValue;
    }
}
