/*
 * Declares tracking of daily-deal UI use under a string key.
 */
using PearlsPeril.DailyDeals;

namespace PearlsPeril.Shared
{
    public interface IDailyDealTracking
    {
        void TrackDailyDealUIUsage(string key, DailyDealData dailyDeal);
    }
}
