/*
 * Declares the daily deal state: offer id, remaining time, availability and freshness flags, the
 * deal data, last purchase time and tracking parameters.
 */
namespace PearlsPeril.DailyDeals {

    using System;
    using System.Collections.Generic;

    public interface IDailyDealModel {
        int OfferId { get; set; }

        TimeSpan TimeLeft { get; }

        bool IsTicking { get; }

        bool IsSoldOut { get; }
        bool IsAvailable { get; set; }
        bool IsOutdated { get; set; }

        bool ShouldShowTabMarker { get; set; }

        DailyDealData DailyDeal { get; set; }
        DateTime LastPurchaseAt { get; set; }
        Dictionary<string, object> TrackingParams { get; set; }

        /// <summary>
        /// InitTime takes both a start and a current time, while UpdateTime takes only the current
        /// time, so a start time can only be supplied through InitTime.
        /// </summary>
        void InitTime( DateTime startTime, DateTime currentTime );
        void UpdateTime( DateTime currentTime );
    }
}
