namespace PearlsPeril.VideoAds
{
    /// <summary>
    /// A effect flag based service that checks whether ad is available for a feature
    /// </summary>
    public interface IFeatureVideoAdsService
    {
        // Concrete video ad availability
        bool HasAvailableAd { get; }
        
        // This flag will determine whether ads are shown if the player is a buyer or not
        bool ShowIfBuyer { get; }
        
        // Effect flag based on the backend server
        bool BackendAdsAvailability { get; }
        
        /// <summary>
        /// True once the player may not be offered more ads for the feature that day.
        /// </summary>
        bool HasReachedDailyCap { get; } 
        
        //Called when a video ad is watched successfully
        void VideoAdWatchComplete();
    }
}
