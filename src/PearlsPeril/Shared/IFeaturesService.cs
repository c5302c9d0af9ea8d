/*
 * Declares a check of whether a feature is enabled, keyed by FeatureType.
 */
namespace PearlsPeril.Shared
{
    public interface IFeaturesService
    {
        bool IsFeatureEnabled(FeatureType featureType);
    }
}
