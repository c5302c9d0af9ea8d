namespace PearlsPeril.CustomBanner
{
    using System.Collections.Generic;
    using System;

    /// <summary>
    /// The custom banner ad format's end in the game: the ad network asks the current manager for a
    /// banner drawn by the game (OnCreateBanner with the banner's fields, OnDestroyBanner) and
    /// reads back how it went from State.
    /// </summary>
    public class CustomBannerManager : IPPCustomBannerManager
    {
        public enum BannerState
        {
            None,
            Loaded,
            Failed,
            Clicked
        }

        public static CustomBannerManager Current { get; private set; }

        public CustomBannerManager()
        {
            Current = this;
        }

        public Action<Dictionary<string, string>> OnCreateBanner { get; set; }
        public Action OnDestroyBanner { get; set; }

        public BannerState State { get; private set; }

        public void BannerLoaded()
        {
            State = BannerState.Loaded;
        }

        public void BannerFailed()
        {
            State = BannerState.Failed;
        }

        public void BannerClicked()
        {
            State = BannerState.Clicked;
        }
    }
}
