/*
 * Holds the daily deal state shared by the controller and its listeners, and derives the offer's
 * timing from its start time. InitTime must run before UpdateTime, because TimeLeft is measured
 * against offerEndingAt.
 */
using System;
using System.Collections.Generic;

namespace PearlsPeril.DailyDeals
{
    public class DailyDealModel : IDailyDealModel
    {
        public const int DEAL_DURATION_IN_DAYS = 1;
        public const int DELAY_TO_ENSURE_SERVER_SYNC = 5;
        private DateTime offerStartedAt;
        private DateTime offerEndingAt;

        public DailyDealModel()
        {
            DailyDeal = new DailyDealData(DailyDealStatus.None);
        }

        public bool IsAvailable { get; set; }
        public bool IsOutdated { get; set; }
        public bool ShouldShowTabMarker { get; set; }
        public DailyDealData DailyDeal { get; set; }
        public DateTime LastPurchaseAt { get; set; }
        public TimeSpan TimeLeft { get; private set; }
        /// <summary>
        /// The offer is sold out when the last purchase is at or after the offer start. A
        /// LastPurchaseAt of DateTime.MinValue therefore means not sold out.
        /// </summary>
        public bool IsSoldOut => LastPurchaseAt >= offerStartedAt;
        public bool IsTicking => TimeLeft.TotalMilliseconds > 0;
        public int OfferId { get; set; }
        public Dictionary<string, object> TrackingParams { get; set; }

        public void InitTime(DateTime startTime, DateTime currentTime)
        {
            offerStartedAt = startTime;
            // Example: an offer starting at midnight ends at midnight of the next day plus 5
            // seconds. At 23:59:00, TimeLeft is then 65 seconds.
            offerEndingAt = offerStartedAt.AddDays(DEAL_DURATION_IN_DAYS)
                .AddSeconds(DELAY_TO_ENSURE_SERVER_SYNC);
            UpdateTime(currentTime);
        }

        public void UpdateTime(DateTime currentTime)
        {
            TimeLeft = offerEndingAt - currentTime;
        }
    }
}
