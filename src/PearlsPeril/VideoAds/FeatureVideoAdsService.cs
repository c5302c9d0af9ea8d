/*
 * Serves as a base class for per-feature video ad rules. HasAvailableAd combines the virtual
 * BackendAdsAvailability and HasReachedDailyCap with the provider check. Because those return
 * false here, HasAvailableAd stays false until a subclass overrides BackendAdsAvailability.
 * Subclasses pass their own timestamp lists to the shared counting and saving helpers.
 */
using PearlsPeril.Config;
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;
using System.Collections.Generic;
using Alsanor.MinMVC;

namespace PearlsPeril.VideoAds
{
    public abstract class  FeatureVideoAdsService : IFeatureVideoAdsService
    {
        [Inject]
        public IConfigService configService;

        [Inject]
        public IGameStateService gameStateService;

        [Inject]
        public IPPTime ppTime;

        [Inject]
        public IVideoAdsService videoAdsService;

        protected FeatureVideoAdsService()
        {
        }

        protected VideoAdsRewardsConfig Config
        {
            get
            {
                return configService.Get<VideoAdsRewardsConfig>();
            }
        }

        public bool HasAvailableAd => BackendAdsAvailability && !HasReachedDailyCap && videoAdsService.IsProviderAvailable;

        /// <summary>
        /// Counts the trailing run of entries dated today in local time and stops at the first
        /// older one, so the list must be in time order.
        /// </summary>
        protected int GetDailyVideoCount(List<int> transactions)
        {
            var count = 0;
            for (int i = transactions.Count - 1; i >= 0; i--)
            {
                var transactionDate = transactions[i].FromUnixTimeStamp();
                var transactionDateLocal = transactionDate.ToLocalTime();

                if (transactionDateLocal.IsToday())
                {
                    count += 1;
                }
                else
                {
                    break;
                }
            }
            return count;
        }

        /// <summary>
        /// Non-buyers always qualify; buyers qualify only when the config's showVideoAdsToBuyers is
        /// set.
        /// </summary>
        public bool ShowIfBuyer => !gameStateService.GameData.IsBuyer || Config.showVideoAdsToBuyers;

        virtual public bool HasReachedDailyCap => false;
        virtual public bool BackendAdsAvailability => false;
        virtual public void VideoAdWatchComplete() {}

        /// <summary>
        /// Appends the current UTC time as a Unix timestamp, keeping the list in the time order
        /// that GetDailyVideoCount needs.
        /// </summary>
        protected void SaveTransactionsToGameState(ref List<int> transactions)
        {
            var now = ppTime.UtcNow.ToUnixTimeStamp();
            transactions.Add(now);
        }
    }
}
