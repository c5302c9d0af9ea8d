/*
 * Holds ad configuration as a list of entries, one per entry point, each mapping platform names to
 * an enabled flag and to phone and tablet ad unit ids. Lookups find an entry by lowercasing the
 * enum name, so Flyin matches a stored "flyin" and Banner matches "banner". The platform string
 * then selects the settings for that platform. GetAdUnitIdForEnvironment picks the tablet or phone
 * set by device size, then the id named by the environment, and falls back to an empty string.
 */
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Environment;
using static PearlsPeril.Shared.PPAdapters;

namespace PearlsPeril.Config
{

    public class EllaRixConfig : List<EllaRixConfigEntry>
    {
        public enum EntryPoint
        {
            Flyin,
            Banner,
        }

        public bool ShouldShowEllaRix(EntryPoint entryPoint, string platform)
        {
            var platformSpecificConfig = GetPlatformSpecificConfig (entryPoint, platform);
            // A missing entry, or a platform absent from the entry's map, counts as disabled.
            return platformSpecificConfig != null && platformSpecificConfig.enabled;
        }

        public string GetAdUnitIdForEnvironment(EntryPoint entryPoint, EnvironmentConfig environmentConfig)
        {
            var platformSpecificConfig = GetPlatformSpecificConfig (entryPoint, environmentConfig.platform);
            if (platformSpecificConfig == null)
            {
                return string.Empty;
            }
            bool isLargeDevice = Device.IsLargeDevice ();
            var adUnitIds = isLargeDevice ? platformSpecificConfig.adUnitIdsTablet : platformSpecificConfig.adUnitIdsPhone;
            // Only the exact names production, staging and ci match; any other environment name
            // yields an empty string, the same result as a missing platform config.
            switch (environmentConfig.sbsEnvironment)
            {
                case "production":
                    return adUnitIds.production;
                case "staging":
                    return adUnitIds.staging;
                case "ci":
                    return adUnitIds.ci;
            }
            return string.Empty;
        }

        private EllaRixConfigEntry.PlatformSpecificConfig GetPlatformSpecificConfig(EntryPoint entryPoint, string platform)
        {
            // FirstOrDefault means only the first entry is used when an entry point appears twice;
            // the comparison is case-sensitive on the stored side, so a stored "Flyin" would not
            // match.
            var entry = this.FirstOrDefault (x => x.entryPoint == entryPoint.ToString ().ToLower ());
            // ContainsKey guards the indexer below, which would throw for a platform that is not
            // in the map.
            if (entry == null || !entry.platformSpecificConfig.ContainsKey (platform))
            {
                return null;
            }
            return entry.platformSpecificConfig [platform];
        }
    }

    public class EllaRixConfigEntry
    {
        public class PlatformSpecificConfig
        {
            public struct AdUnitIds
            {
                public string ci;
                public string staging;
                public string production;
            }

            public bool enabled;
            public AdUnitIds adUnitIdsPhone;
            public AdUnitIds adUnitIdsTablet;
        }

        public string entryPoint;
        public Dictionary<string, PlatformSpecificConfig> platformSpecificConfig;
    }
}
