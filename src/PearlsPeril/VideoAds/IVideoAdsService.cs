using System;
using PearlsPeril.Tracking;

namespace PearlsPeril.VideoAds
{
    public enum VideoAdResult
    {
        /// <summary>
        /// Error is for SDK faults only; when no ad is there, report Unavailable instead.
        /// </summary>
        Error, //General error. If unavailable do not report an error. The error status reports only errors in SDK behaviour.
        Unavailable,
        Cancelled,
        Success
    }

    /// <summary>
    /// An implementation of this interface acts as a adapter to the provider (Fyber, Vungle, etc)
    /// </summary>
    public interface IVideoAdsService
    {   
        /// <summary>
        /// Must be called before ShowVideoAd or IsProviderAvailable are used.
        /// </summary>
        void Init();
        /// <summary>
        /// The handler gets one of the VideoAdResult values, and source says which feature asked
        /// for the ad.
        /// </summary>
        void ShowVideoAd(TrackingSource source, Action<VideoAdResult> videoAdFinishHandler);
        // Returns true if the mediation provider has a video available
        bool IsProviderAvailable { get; }
        /// <summary>
        /// Name of the ad partner behind this adapter.
        /// </summary>
        string VideoAdPartner { get; }
    }
}
