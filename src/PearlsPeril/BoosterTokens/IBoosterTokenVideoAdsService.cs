/*
 * Extends IFeatureVideoAdsService for booster tokens with a flag for whether video ads can be
 * offered and a call to refresh their data.
 */
namespace PearlsPeril.BoosterTokens
{
    using VideoAds;

    public interface IBoosterTokenVideoAdsService : IFeatureVideoAdsService
    {
        bool CanOfferVideoAds { get; }

        void UpdateVideoAdsData();
    }
}
