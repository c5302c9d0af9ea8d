using System.Collections.Generic;
using PearlsPeril.AdventureClubs;
using PearlsPeril.GameService;
using PearlsPeril.GameState;
using PearlsPeril.Localization;
using PearlsPeril.Logging;
using PearlsPeril.Magic8Ball;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using Alsanor.Core.Utilities;
using Alsanor.MinMVC;

namespace PearlsPeril.Config {
    public class TrackingConfig : List<TrackingCallConfig> {
        /// <summary>
        /// Key is table and action name joined by two underscores, e.g. "game__start".
        /// </summary>
        public static string NameForConfig(TrackingCallConfig config) {
            return string.Format("{0}__{1}", config.table, config.action_name);
        }

        /// <summary>
        /// Builds a lookup keyed by that name; on duplicates the first entry in list order wins and
        /// later ones are ignored.
        /// </summary>
        public Dictionary<string, TrackingCallConfig> CallConfigs() {
            Dictionary<string, TrackingCallConfig> dictionary =
                new Dictionary<string, TrackingCallConfig>();
            
            foreach (TrackingCallConfig config in this) {
                string name = NameForConfig(config);
                if (dictionary.ContainsKey(name)) {
                    continue;
                }
                dictionary[name] = config;
            }

            return dictionary;
        }
    }

    /// <summary>
    /// Each parameter field is a flag: only the value "x" makes it tracked; the field holds no data
    /// itself.
    /// </summary>
    public class TrackingCallConfig {
        public string table;
        public string action;
        public string action_name;
        public string at;                   // Session duration
        public string ag;                   // Days since install
        public string e;                    // Current Energy
        public string pc;                   // Current Prestige
        public string bc;                   // Current Badge
        public string cc;                   // Current Coins
        public string cashct;               // Current Cash
        public string uas;                  // User Activity Segment
        public string msid;                 // Most advanced sceneID
        public string mcid;                 // Most advanced chapterID
        public string ppd;                  // PPD
        public string rec;                  // regions explored count
        public string coc;
        public string sc;                   // Session count
        public string reset;                // If the user has already reseted progression or not
        public string b;                    // If the user is a buyer or not
        public string s;                    // Facebook Id
        public string col;
        public string cm;
        public string cr;
        public string stc;
        public string version;              // The game version the user using
        public string game_lng;             // The game's selected language
        public string gcs;                  // Game service user id
        public string guid;                 // Game service user id
        public string fid;                  // Adventure club id
        public string m8b_energy;           // The targeted offer id
    }
}
