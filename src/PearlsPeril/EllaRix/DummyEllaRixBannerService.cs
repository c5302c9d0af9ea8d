/*
 * Implements the banner service interface with no behaviour: every method returns at once, and the
 * loaded and failed actions are stored but never invoked.
 */
using System;

namespace PearlsPeril.EllaRix
{
    public class DummyEllaRixBannerService : IEllaRixBannerService
    {
        public Action OnBannerLoaded { get; set; }

        public Action OnBannerFailed { get; set; }

        public void Init()
        {
        }

        public void CreateBanner()
        {
        }

        public void ShowBanner()
        {
        }

        public void DestroyBanner()
        {
        }
    }
}
