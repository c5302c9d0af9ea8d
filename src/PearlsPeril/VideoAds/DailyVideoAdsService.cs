/*
 * Drives the daily rewarded-video flow. ShouldSeeDailyAds gates everything on the feature flag,
 * the backend's video_ads flag, provider availability and a per-day count of stored ad timestamps
 * compared against the segment's maxVideos. ShowDailyVideoAdsPanel opens the popup, whose watch
 * button calls ShowDailyAd. AdFinishHandler then branches on the result. On success,
 * GiveRewardRoutine records a timestamp, grants a weighted-random reward, reports it to the
 * backend, stores the returned availability, tracks the view and reopens the popup for the next
 * ad. VideoIsPlaying and VideoAdsAvailabilityDidChange let other code follow playback and
 * availability changes.
 */
using System.Collections;
using System.Collections.Generic;
using PearlsPeril.Backend;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using PearlsPeril.HOScene;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using PearlsPeril.Shared.Matcher;
using PearlsPeril.Tracking;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.UnityFramework;

namespace PearlsPeril.VideoAds
{
    public class DailyVideoAdsService
    {
        [Inject]
        public IConfigService configService;

        [Inject]
        public IFeaturesService featuresService;

        [Inject]
        public ISceneService sceneService;

        [Inject]
        public IGameStateService gameDataService;

        [Inject]
        public IVideoAdsService videoAdsService;

        [Inject]
        public IResourceManager resourceManager;

        [Inject]
        public IGeneralBackendService backendService;

        [Inject]
        public TrackingService trackingService;

        [Inject]
        public ExtraRewards extraRewards;

        [Inject]
        public IPlayerPrefsService playerPrefsService;

        [Inject]
        public IWooroutineRunner wooroutineRunner;

        [Inject]
        public ISceneManager sceneManager;

        [Inject]
        public IPPTime ppTime;

        [Inject]
        public IMatcher matcher;

        public PPSignal VideoAdsAvailabilityDidChange
        {
            get;
            private set;
        }

        public PPSignal<bool> VideoIsPlaying
        {
            get;
            private set;
        }

        public DailyVideoAdsService()
        {
            // The signals are created with the service, so subscribers can attach before any ad is
            // shown.
            VideoAdsAvailabilityDidChange = new PPSignal();
            VideoIsPlaying = new PPSignal<bool>();
        }

        /// <summary>
        /// Re-read on every access: it fetches VideoAdsConfig and picks the "daily_videos" entry
        /// for the cached player segment.
        /// </summary>
        private VideoAdsConfig.VideoAdsFeatureConfig VideoAdsConfig
        {
            get
            {
                VideoAdsConfig config = configService.Get<VideoAdsConfig>();
                VideoAdsConfig.VideoAdsFeatureConfig featureConfig = config.GetFeatureConfigForSegment("daily_videos", PlayerSegment);
                return featureConfig;
            }
        }

        /// <summary>
        /// Empty means not yet resolved; PlayerSegment asks SegmentsConfig again each time while it
        /// is still empty.
        /// </summary>
        private string playerSegment = string.Empty;

        private string PlayerSegment
        {
            get
            {
                if (playerSegment.IsNullOrEmpty())
                {
                    playerSegment = configService.Get<SegmentsConfig>().GetPlayerSegment(matcher);
                }
                return playerSegment;
            }
        }

        /// <summary>
        /// Stored inverted: the saved flag is hasSeenAdsIntro, so setting IsNewToAds to false
        /// persists true.
        /// </summary>
        public bool IsNewToAds
        {
            get
            {
                return !playerPrefsService.Data.videoAds.hasSeenAdsIntro;
            }
            set
            {
                playerPrefsService.Save(data => data.videoAds.hasSeenAdsIntro = !value);
            }
        }

        /// <summary>
        /// Evaluated left to right with short-circuiting, so the config lookup and the daily count
        /// run only when the earlier checks pass.
        /// </summary>
        public bool ShouldSeeDailyAds => IsEnabled && !BackendCapReached && videoAdsService.IsProviderAvailable && !DailyCapReached;

        private bool IsEnabled => featuresService.IsFeatureEnabled(FeatureType.VIDEO_ADS);

        private bool BackendCapReached => !gameDataService.GameData.video_ads;

        private bool DailyCapReached => GetDailyVideoCount() >= VideoAdsConfig.maxVideos;

        /// <summary>
        /// Counts only the trailing run of timestamps that fall on today in local time, scanning
        /// from the end and stopping at the first older one. For example, [yesterday, today, today]
        /// gives 2. This relies on the list being in time order, which holds because
        /// GiveRewardRoutine appends the current time.
        /// </summary>
        private int GetDailyVideoCount()
        {
            List<int> transactions = gameDataService.GameData.ad_transactions;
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

        public void ShowDailyVideoAdsPanel()
        {
            if (ShouldSeeDailyAds)
            {
                OpenVideoAdsPopup(p => p.ShowWatchVideoAdPanel(ShowDailyAd));
            }
        }

        /// <summary>
        /// Re-checked here because the popup can call this later, after a cap may have been
        /// reached.
        /// </summary>
        private void ShowDailyAd()
        {
            if (ShouldSeeDailyAds)
            {
                VideoIsPlaying.Dispatch(true);
                videoAdsService.ShowVideoAd(TrackingSource.ADS_FROM_DAILY_VIDEO, AdFinishHandler);
            }
        }

        private void AdFinishHandler(VideoAdResult result)
        {
            // Dispatched for every result, so playback always reports as stopped before any
            // follow-up popup opens.
            VideoIsPlaying.Dispatch(false);

            switch (result)
            {
                case VideoAdResult.Success:
                    wooroutineRunner.StartCoroutine(GiveRewardRoutine());
                    break;
                // A cancelled ad reopens the watch panel so the player can try again; results not
                // listed here open nothing.
                case VideoAdResult.Cancelled:
                    OpenVideoAdsPopup(p => p.ShowWatchVideoAdPanel(ShowDailyAd));
                    break;
                case VideoAdResult.Error:
                case VideoAdResult.Unavailable:
                    OpenVideoAdsPopup(p => p.ShowErrorPanel());
                    break;
            }
        }

        private IEnumerator GiveRewardRoutine()
        {
            var now = ppTime.UtcNow.ToUnixTimeStamp();
            // The timestamp is stored first, so the daily count already includes this view while
            // the reward is being resolved.
            gameDataService.GameData.ad_transactions.Add(now);
            var rewardProbabilitiesConfig = configService.Get<RewardsProbabilities>();
            var probs = rewardProbabilitiesConfig.probabilities[VideoAdsConfig.probability];

            // Resolve reward
            string reward = extraRewards.WeightedRandom(probs, providers: null, silent: true);
            // Only the first resolved resource is granted; fallbackCoins from the segment config
            // is passed in alongside the drawn reward.
            List<Resource> resources = extraRewards.ResolveRewards(new List<string> { reward }, VideoAdsConfig.fallbackCoins);
            Resource resourceReward = resources[0];

            // Give reward
            resourceManager.AddResources(resourceReward);

            var wooRewardUserResponse = backendService.VideoAdsRewardUser(resourceReward.Name, resourceReward.Amount);

            //wait for response from backend
            yield return wooRewardUserResponse;

            // The backend response decides whether more ads are available; false makes
            // BackendCapReached true.
            gameDataService.GameData.video_ads = wooRewardUserResponse.ReturnValue.available;

            var parameters = new Dictionary<string, object>();
            parameters[TrackingParameters.TYPE] = videoAdsService.VideoAdPartner;
            parameters["reward"] = resourceReward.Name;
            parameters[TrackingParameters.SUBTYPE] = resourceReward.Amount;
            trackingService.TrackAd("ads__watch_ad", TrackingSource.ADS_FROM_DAILY_VIDEO, parameters);

            VideoAdsAvailabilityDidChange.Dispatch();
            // The next-ad panel again routes to ShowDailyAd, so the player can chain views until a
            // cap stops ShouldSeeDailyAds.
            OpenVideoAdsPopup(p => p.ShowWatchNextAdPanelWithReward(resourceReward, ShowDailyAd));
        }

        private void OpenVideoAdsPopup(System.Action<VideoAdsUIRoot> onComplete)
        {
            // The callback runs only once the popup scene has finished initializing, and it
            // receives the loaded VideoAdsUIRoot.
            sceneManager.LoadSceneAndAwaitInitialization<VideoAdsUIRoot>(true, true).OnComplete += r => onComplete(r.ReturnValue);
        }
    }
}
