/*
 * Tracks booster-token video ads in two stores. Completed views are kept as transactions in the
 * game state and checked against a daily cap from config. The number of times an ad has been
 * offered is kept in player prefs over a rolling 24-hour window. CanOfferVideoAds reads that offer
 * count and timestamp, UpdateVideoAdsData advances them, and ResetVideoAdsCounter clears the count
 * when the window has passed.
 */
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using PearlsPeril.VideoAds;
using Alsanor.MinMVC;
using Alsanor.Signals;
using static PearlsPeril.Shared.PPAdapters;

namespace PearlsPeril.BoosterTokens
{
    public class BoosterTokenVideoAdsService : FeatureVideoAdsService, IBoosterTokenVideoAdsService
    {
        [Inject]
        public IPlayerPrefsService playerPrefsService;

        public override void VideoAdWatchComplete()
        {
            // Records the completed view in the game data by reference; HasReachedDailyCap counts
            // these same transactions.
            SaveTransactionsToGameState(ref gameStateService.GameData.booster_ad_transactions);
        }

        public override bool HasReachedDailyCap
        {
            get
            {
                return GetDailyVideoCount(gameStateService.GameData.booster_ad_transactions) >=
                       Config.maxBoosterVideos;
            }
        }

        public override bool BackendAdsAvailability
        {
            get
            {
                return gameStateService.GameData.booster_video_ads;
            }
        }

        /// <summary>
        /// Reading this property can write player prefs, because a stale window resets the stored
        /// offer count.
        /// </summary>
        public bool CanOfferVideoAds
        {
            get
            {
                if (!HasAvailableAd)
                {
                    return false;
                }

                int lastTimeOfferedVideoAd = playerPrefsService.Data.videoAds.boosterTokenLastOfferedVideoAd;
                int offeredVideoAdCount = playerPrefsService.Data.videoAds.boosterTokenOfferedVideoAdCount;
                long timeStampFor24HoursBehind = Time.Now.AddHours(-24).ToUnixTimeStamp();

                // The timestamp is set only on the first offer of a window, so the window ends 24
                // hours after that first offer, not after the latest one.
                if (lastTimeOfferedVideoAd < timeStampFor24HoursBehind)
                {
                    ResetVideoAdsCounter();
                    offeredVideoAdCount = 0;
                }

                // For example, counts 0, 1 and 2 allow an offer. After the third
                // UpdateVideoAdsData the count is 3, and offers stop until the window expires.
                bool shouldShowOfferVideoAds = offeredVideoAdCount < 3;

                return shouldShowOfferVideoAds;
            }
        }

        public void UpdateVideoAdsData()
        {
            // Only the first offer in a window stamps the time; later offers just increment, which
            // keeps the window anchored.
            if (playerPrefsService.Data.videoAds.boosterTokenOfferedVideoAdCount == 0)
            {
                playerPrefsService.Save(data =>
                {
                    data.videoAds.boosterTokenLastOfferedVideoAd = Time.UtcNowEpoch;
                }, false);
            }

            playerPrefsService.Save(data =>
            {
                data.videoAds.boosterTokenOfferedVideoAdCount += 1;
            }, false);
        }

        private void ResetVideoAdsCounter()
        {
            playerPrefsService.Save(data =>
            {
                data.videoAds.boosterTokenOfferedVideoAdCount = 0;
            }, false);
        }
    }
}
