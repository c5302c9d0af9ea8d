using System.Collections.Generic;
using Alsanor.MinMVC;

namespace PearlsPeril.CustomBanner
{
    /// <summary>
    /// Keeps the custom banner the ad network last asked for, until it takes it back, and reports
    /// it as loaded.
    /// </summary>
    public class PPCustomBannerProvider
    {
        [Inject]
        public PPCustomBannerFactory factory;

        private IPPCustomBannerManager manager;

        public Dictionary<string, string> Banner { get; private set; }

        public void Init()
        {
            manager = factory.Create();
            manager.OnCreateBanner = data =>
            {
                Banner = data;
                manager.BannerLoaded();
            };
            manager.OnDestroyBanner = () => Banner = null;
        }
    }
}
