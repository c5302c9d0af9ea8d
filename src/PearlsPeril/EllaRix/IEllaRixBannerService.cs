using System;

namespace PearlsPeril.EllaRix
{
    /// <summary>
    /// Wraps a cross-promotion banner; set the callbacks before CreateBanner so no load result is
    /// missed.
    /// </summary>
    public interface IEllaRixBannerService
    {
        //Called once the network banner is loaded
        Action OnBannerLoaded { get; set; }
        //Called once the network banner fails loading
        Action OnBannerFailed { get; set; } 
        void Init();
        void CreateBanner();
        void ShowBanner();
        /// <summary>
        /// Frees the banner, and CreateBanner is needed again before the next ShowBanner.
        /// </summary>
        void DestroyBanner();
    }
}
