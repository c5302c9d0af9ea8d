/*
 * Holds keyed entries for the what's-new popup, each with a date window, a chapter range, show
 * limits, and platform, version, feature and A/B filters. GetEnabledConfig passes each entry to a
 * validator and returns the first one it accepts, or null. Get throws on a missing key and stamps
 * the key onto the entry, so later code knows which popup it holds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.GameState;
using PearlsPeril.Island;
using PearlsPeril.Shared;
using Newtonsoft.Json;

namespace PearlsPeril.Config {
    public class WhatsNewPopupConfig : Dictionary<string, WhatsNewPopupConfigEntry> {
        public WhatsNewPopupConfigEntry GetEnabledConfig(WhatsNewPopupConfigValidator validator) {
            // Dictionary enumeration order is not guaranteed, so when several entries are enabled,
            // which one wins is unspecified.
            var keys = Keys.ToArray();
            foreach (var key in keys) {
                var entry = Get(key);
                if (validator.IsEnabled(entry)) {
                    return entry;
                }
            }
            return null;
        }

        public WhatsNewPopupConfigEntry Get(string entryKey) {
            WhatsNewPopupConfigEntry popupEntry;
            TryGetValue(entryKey, out popupEntry);
            if (popupEntry == null) {
                throw new Exception("Can't find whats new popup config entry for key'" + entryKey + "'!");
            }

            // The key is rewritten on every lookup, so any entry returned by Get or
            // GetEnabledConfig carries its dictionary key.
            popupEntry.entryKey = entryKey;

            return popupEntry;
        }
    }

    public class WhatsNewPopupConfigEntry {
        [JsonIgnore]        //we don't want to send this through, since it's only used internally as a copy of the WhatsNewPopupConfig key
        public string entryKey;
        public bool enabled;
        public DateTime endDate;
        public int maxChapter;
        public int maxShownCount;
        public int minChapter;
        public Dictionary<string, PlatformSpecificConfig> platforms;
        public DateTime startDate;
        public float timeBetweenShownInHours;
        public List<string> versions;
        public List<string> featureFilter;
        public List<string> abTestFilter;

        public class PlatformSpecificConfig {
            public bool enabled;
        }
    }
}
