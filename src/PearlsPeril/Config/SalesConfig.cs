/*
 * Describes timed sales and how they are shown. SalesConfig lists sale entries and returns the one
 * active at a given epoch time, while SalesViewConfig holds view assets and localization keys per
 * sale id, plus a standard entry.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace PearlsPeril.Config {
    public class SalesConfig : List<SalesConfigEntry> {
        public SalesConfigEntry GetActiveSaleConfig(int utcNowEpoch) {
            // Returns the first active entry in list order, or null when none is active, so
            // overlapping sales resolve to the earlier one.
            return Find((e) => { return e.IsActive(utcNowEpoch); });
        }
    }

    public class SalesConfigEntry {
        public string sale_id;
        public string bundle_id;
        public string theme;
        public int min_chapter;
        public int start;
        public int end;
        /// <summary>
        /// Runtime state only; it is never read from or written to JSON.
        /// </summary>
        [JsonIgnore]
        public bool isPurchased;

        public bool IsActive(int utcNowEpoch) {
            // Both bounds are exclusive, so at exactly start or end the sale is inactive.
            return start < utcNowEpoch && end > utcNowEpoch;
        }
    } 

    public class SalesViewConfig {
        public Entry[] sales; 
        public Entry standard; 

        public class Entry {
            public string id;
            public View view;
            public LocaKeys localization;

            public class View {
                public string character;
                public string symbol;
                public string icon;
                public int icon_height;
                public string popup_asset;
            }

            public class LocaKeys {
                public string title;
                public string button;
            }
        }
    }
}
