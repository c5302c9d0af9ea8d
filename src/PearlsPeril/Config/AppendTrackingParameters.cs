/*
 * Builds the key/value fields attached to a tracking call from a TrackingCallConfig, where each
 * config field set to "x" asks for one value. FromConfig reads the current game data once, then
 * pulls the remaining values from the injected session, game service, club, social, player prefs,
 * scene, localization and offers services. FromConfigWith runs FromConfig and then lays
 * caller-supplied parameters over the result. Values that come from game data are left out while
 * no game data is loaded. Most requested values read their service without a null check, so the
 * injected fields must be set before either method is called.
 */
using System;
using System.Collections.Generic;
using PearlsPeril.AdventureClubs;
using PearlsPeril.GameService;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.Localization;
using PearlsPeril.Logging;
using PearlsPeril.Magic8Ball;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using Alsanor.Core.Utilities;
using Alsanor.MinMVC;

namespace PearlsPeril.Config {
    public class AppendTrackingParameters {
        [Inject]
        public ISessionService sessionService;

        [Inject]
        public AdventureClubsService adventureClubsService;

        [Inject]
        public IFacebookService facebookService;

        [Inject]
        public IGameStateService gameDataService;

        [Inject]
        public IGameService gameService;

        [Inject]
        public ILocalizationService localizationService;

        [Inject]
        public IPlayerPrefsService playerPrefsService;

        [Inject]
        public ISceneService sceneService;

        [Inject]
        public ITargetedOffersService targetedOffersService;

        [Inject]
        public ILog log;

        /// <summary>
        /// Caller parameters are written after the config-derived ones, so they win on key clashes;
        /// for example, passing "cc" replaces the coin count. A null or empty parameters dictionary
        /// returns FromConfig's result unchanged.
        /// </summary>
        public Dictionary<string, object> FromConfigWith(TrackingCallConfig callConfig, Dictionary<string, object> parameters) {
            Dictionary<string, object> dictionary = FromConfig(callConfig);
            if (!parameters.IsNullOrEmptyEnumerable()) {
                foreach (var pair in parameters) {
                    dictionary[pair.Key] = pair.Value;
                }
            }
            return dictionary;
        }

        public Dictionary<string, object> FromConfig(TrackingCallConfig callConfig) {
            // When the service or its data is null, every field gated on gameStateLoaded is
            // skipped, and "sc" falls back to 0.
            GameStateData data = gameDataService == null ? null : gameDataService.GameData;
            bool gameStateLoaded = data != null;

            Dictionary<string, object> parameters = new Dictionary<string, object>();

            // The entry is keyed by the action string itself: action "click" with action_name
            // "open" adds {"click": "open"}. It is added only when both strings are non-empty.
            if (!callConfig.action.IsNullOrEmpty() && !callConfig.action_name.IsNullOrEmpty()) {
                parameters[callConfig.action] = callConfig.action_name;
            }

            // The id is looked up once for both gcs and guid.
            if (IsMarkedToTrack(callConfig.gcs) || IsMarkedToTrack(callConfig.guid)) {
                // If the game service is unavailable or not authenticated, neither "gcs" nor
                // "guid" is added, even when requested.
                if (gameService.IsAvailable && gameService.IsAuthenticated) {
                    var gameServiceId = gameService.UserIdentifier;

                    // An empty id is sent as "-1" along with a warning, so the requested keys are
                    // still present.
                    if (String.IsNullOrEmpty(gameServiceId)) {
                        gameServiceId = "-1";
                        log.Warn("GameService is authenticated but missing user identifier!");
                    }

                    if (IsMarkedToTrack(callConfig.guid)) {
                        parameters["guid"] = gameServiceId;    
                    }

                    if (IsMarkedToTrack(callConfig.gcs)) {
                        parameters["gcs"] = gameServiceId;
                    }
                }
            }
            
            if (gameStateLoaded && IsMarkedToTrack(callConfig.e)) {
                parameters["e"] = data.energy.amount;
            }

            if (gameStateLoaded && IsMarkedToTrack(callConfig.pc)) {
                parameters["pc"] = data.prestige;
            }

            if (gameStateLoaded && IsMarkedToTrack(callConfig.bc)) {
                parameters["bc"] = data.badges;
            }

            if (gameStateLoaded && IsMarkedToTrack(callConfig.cc)) {
                parameters["cc"] = data.coins;
            }

            if (gameStateLoaded && IsMarkedToTrack(callConfig.cashct)) {
                parameters["cashct"] = data.cash;
            }

            if (gameStateLoaded && IsMarkedToTrack(callConfig.uas)) {
                parameters["uas"] = data.activity_segment;
            }

            if (gameStateLoaded && IsMarkedToTrack(callConfig.reset)) {
                // Flags are sent as the strings "0" and "1", not as booleans.
                parameters["reset"] = !data.HasResetProgression ? "0" : "1";
            }

            if (gameStateLoaded && IsMarkedToTrack(callConfig.b)) {
                parameters["b"] = !data.IsBuyer ? "0" : "1";
            }

            if (gameStateLoaded && IsMarkedToTrack(callConfig.coc)) {
                int cocItemCount = 0;

                // The count stays 0 when the inventory has no coins entry.
                InventoryItem item = data.inventory.GetEntry(CurrencyId.COINS);
                if (item != null) {
                    cocItemCount = item.amount;
                }

                parameters["coc"] = cocItemCount;
            }

            if (IsMarkedToTrack(callConfig.at)) {
                parameters["at"] = PPAdapters.Time.SessionDuration;
            }

            if (IsMarkedToTrack(callConfig.sc)) {
                // This is the only game-data value that is still sent without loaded data, as 0.
                parameters["sc"] = data != null ? data.session_count : 0;
            }

            if (IsMarkedToTrack(callConfig.version)) {
                parameters["version"] = BuildVersion.Instance.ToString();
            }

            if (IsMarkedToTrack(callConfig.msid)) {
                parameters["msid"] = sceneService.FurthestUnlockedScene;
            }


            // "fid" is added only while the player belongs to a club.
            if (IsMarkedToTrack(callConfig.fid) && adventureClubsService.HasClub) {
                parameters["fid"] = adventureClubsService.MyClubId;
            }

            if (IsMarkedToTrack(callConfig.mcid)) {
                // The chapter is derived from the same furthest unlocked scene that "msid"
                // reports.
                parameters["mcid"] = SceneService.GetChapterIdFromSceneId(sceneService.FurthestUnlockedScene);
            }

            if (IsMarkedToTrack(callConfig.ag)) {
                parameters["ag"] = sessionService.DaysSinceInstall;
            }

            if (IsMarkedToTrack(callConfig.s) && facebookService.HasUserData) {
                // Int64.Parse throws when the id is not a base-10 integer that fits in a long,
                // which aborts the whole build.
                parameters["s"] = Int64.Parse(facebookService.FacebookUser.id);
            }

            if (IsMarkedToTrack(callConfig.ppd) && playerPrefsService.DeviceAuth.hasAccount) {
                parameters["ppd"] = playerPrefsService.DeviceAuth.userId;
            }

            if (IsMarkedToTrack(callConfig.game_lng)) {
                parameters["game_lng"] = localizationService.DetermineLanguage().ToIsoCode();
            }
            
            if (IsMarkedToTrack(callConfig.m8b_energy)) {
                parameters[TrackingParameters.MAGIC_8_BALL_ENERGY] = targetedOffersService.TargetedOfferId;
            }
            
            if (gameStateLoaded && IsMarkedToTrack(callConfig.rec)) {
                // Counts the cells equal to 1 across the jagged array, so {{1,0},{1,1,2}} gives
                // "3"; the result is sent as a string, and each row must be non-null.
                int[][] regions = gameDataService.GameData.regions;
                int fieldCount = 0;
                for (int i = 0; i < regions.Length; i++) {
                    for (int j = 0; j < regions[i].Length; j++) {
                        if (regions[i][j] == 1) {
                            fieldCount++;
                        }
                    }
                }
                parameters["rec"] = fieldCount.ToString();
            }

            return parameters;
        }

        /// <summary>
        /// This is an exact, case-sensitive match, so null, empty and "X" all mean the value was
        /// not requested.
        /// </summary>
        private static bool IsMarkedToTrack(string configProperty) {
            return configProperty == "x";
        }
    }
}
