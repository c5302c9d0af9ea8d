/*
 * Video-ad handling for tournament free tickets, built on FeatureVideoAdsService. A completed view
 * is written to the tournament ad transaction list and tracked, and that same list drives the
 * daily cap.
 */
using System.Collections.Generic;
using DG.Tweening;
using PearlsPeril.Tracking;
using PearlsPeril.VideoAds;
using UnityEngine;
using Alsanor.MinMVC;
using TrackingService = PearlsPeril.Shared.TrackingService;

namespace PearlsPeril.Tournament.Service
{
    public class TournamentVideoAdsService : FeatureVideoAdsService, ITournamentVideoAdsService
    {
        [Inject]
        public TrackingService trackingService;

        const string VIDEO_AD_TRACKING_FLAG = "free_ticket";

        public override void VideoAdWatchComplete()
        {
            // Passing by ref lets the base method store the updated list back into game data.
            SaveTransactionsToGameState(ref gameStateService.GameData.tournament_ad_transactions);

            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { TrackingParameters.TYPE, videoAdsService.VideoAdPartner },
                { "reward", VIDEO_AD_TRACKING_FLAG }
            };

            trackingService.TrackAd("ads__watch_ad", TrackingSource.ADS_FROM_TOURNAMENT, parameters);
        }

        /// <summary>
        /// The cap is reached once today's count in the tournament transaction list hits
        /// Config.maxTournamentVideos.
        /// </summary>
        public override bool HasReachedDailyCap => GetDailyVideoCount(gameStateService.GameData.tournament_ad_transactions) >= Config.maxTournamentVideos;
        public override bool BackendAdsAvailability => gameStateService.GameData.tournament_video_ads;
    }
}
