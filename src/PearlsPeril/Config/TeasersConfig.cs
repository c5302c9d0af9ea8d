/*
 * Maps teaser ids to entries that hold a URL and an enabled flag limited to a date window.
 */
using UnityEngine;
using System.Collections.Generic;

namespace PearlsPeril.Config {
    public class TeasersConfig : Dictionary<string, TeaserConfigEntry> {
        public const string FEATURE_TEASER = "feature_teasure";

        public TeaserConfigEntry Get(string id) {
            TeaserConfigEntry teaserConfig;
            // A missing id and an id mapped to null both throw rather than return null.
            TryGetValue(id, out teaserConfig);
            if (teaserConfig == null) {
                throw new System.Exception("Can't find teaser config entry for id'" + id + "'!");
            }

            return teaserConfig;
        }
    }

    public class TeaserConfigEntry {
        public string url;
        public bool enabled;
        public System.DateTime startDate;
        public System.DateTime endDate;

        public bool IsEnabled() {
            System.DateTime now = Shared.PPAdapters.Time.UtcNow;
            // now must lie strictly between startDate and endDate, and enabled must also be true.
            return enabled && now > startDate && now < endDate;
        }
    }
}
