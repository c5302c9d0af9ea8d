/*
 * Contract for a feature's ad availability, buyer gating and completion callback.
 */
namespace PearlsPeril.VideoAds
{
    public interface IFeatureVideoAdsService
    {
        bool HasAvailableAd { get; }
        bool ShowIfBuyer { get; }
        void VideoAdWatchComplete();
    }
}
