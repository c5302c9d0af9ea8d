/*
 * Registers banner and interstitial ad unit ids with MoPub and loads the plugins for each id only
 * once per process. Two static lists record the ids already loaded. A null or empty id is logged
 * as an error and ignored, and a repeated id returns without calling MoPub again.
 */
using System.Collections.Generic;
using Alsanor.Services.ErrorAnalytics;
using ErrorLog = Alsanor.Services.ErrorAnalytics.Log;
namespace PearlsPeril.EllaRix
{
    public static class MoPubPluginLoader
    {

        /// <summary>
        /// These lists are static and outlive the services, so running a service's Init again after
        /// Cleanup does not reload the plugins.
        /// </summary>
        private static readonly List<string> bannerAdUnitIds = new List<string>();
        private static readonly List<string> interstitialAdUnitIds = new List<string>();


        public static void RegisterBannerAdUnitId(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                ErrorLog.Error("MoPub Error", "Banner id is null or empty!");
                return;
            }
            if (bannerAdUnitIds.Contains(id))
            {
                return;
            }
            bannerAdUnitIds.Add(id);
            MoPub.loadBannerPluginsForAdUnits(new string[] { id });
        }

        public static void RegisterInterstitialAdUnitId(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                ErrorLog.Error("MoPub Error", "Interstitial id is null or empty!");
                return;
            }
            if (interstitialAdUnitIds.Contains(id))
            {
                return;
            }
            interstitialAdUnitIds.Add(id);
            MoPub.loadInterstitialPluginsForAdUnits(new string[] { id });
        }
    }
}
