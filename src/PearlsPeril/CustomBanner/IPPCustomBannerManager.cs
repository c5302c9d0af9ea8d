/*
 * Declares a banner manager whose create and destroy callbacks are settable Action properties, and
 * which is told when a banner loads, fails or is clicked.
 */
namespace PearlsPeril.CustomBanner
{
    using System.Collections.Generic;
    using System;

    public interface IPPCustomBannerManager
    {
        Action<Dictionary<string, string>> OnCreateBanner { get; set; }
        Action OnDestroyBanner { get; set; }

        void BannerLoaded();
        void BannerFailed();
        void BannerClicked();
    }
}
