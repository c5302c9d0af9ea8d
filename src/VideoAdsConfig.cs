/*
 * Holds video ad settings per feature and then per player segment.
 */
using System.Collections.Generic;
using PearlsPeril.Environment;
using PearlsPeril.Logging;
using PearlsPeril.Shared;

public class VideoAdsConfig : Dictionary<string, Dictionary<string, VideoAdsConfig.VideoAdsFeatureConfig>> {
    /// <summary>
    /// Returned whenever the feature or segment is missing, with maxVideos set to -1. The same
    /// instance is returned each time.
    /// </summary>
    private readonly VideoAdsFeatureConfig emptyConfig = new VideoAdsFeatureConfig{ maxVideos = -1 };

    public VideoAdsFeatureConfig GetFeatureConfigForSegment(string feature, string segment) {
        if (this != null && ContainsKey(feature) && this[feature] != null && this[feature].ContainsKey(segment)) {
            return this[feature][segment];
        }
        return emptyConfig;
    }

    public class VideoAdsFeatureConfig {
        public string probability;
        public int maxVideos;
        public int fallbackCoins;
    }
}
