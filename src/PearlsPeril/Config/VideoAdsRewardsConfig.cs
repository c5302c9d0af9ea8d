/*
 * Holds video ad limits: whether buyers see ads, the tournament and booster video caps, and the
 * booster token extension.
 */
using System;

namespace PearlsPeril.Config {
    [Obsolete("This class is deprecated: to be removed after Tournament and Booster configs refactored out of here.")]
    public class VideoAdsRewardsConfig {
        public bool showVideoAdsToBuyers;
        public int maxTournamentVideos;
        public int maxBoosterVideos;
        public int boosterTokenRewardExtension;
    }
}
