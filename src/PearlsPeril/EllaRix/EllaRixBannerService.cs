/*
 * Drives a MoPub banner for the Banner entry point, gated on the config's enabled flag for the
 * current platform. Init must run first: it loads the config, registers the ad unit id with the
 * plugin loader and subscribes to MoPub's ad loaded and failed events. Those events are forwarded
 * to OnBannerLoaded and OnBannerFailed. Create, show and destroy each re-check the flag and
 * re-read the ad unit id, so they do nothing while disabled, and Cleanup unsubscribes under the
 * same check.
 */
using System;
using PearlsPeril.Config;
using PearlsPeril.Environment;
using Alsanor.MinMVC;

namespace PearlsPeril.EllaRix
{
    public class EllaRixBannerService : IEllaRixBannerService
    {
        [Inject]
        public IEnvironment environmentConfig;

        [Inject]
        public IConfigService configService;

        private EllaRixConfig ellaRixConfig;

        public Action OnBannerLoaded { get; set; }

        public Action OnBannerFailed { get; set; }

        /// <summary>
        /// Read on every call, so this depends on Init having loaded ellaRixConfig first.
        /// </summary>
        private bool IsEnabled
        {
            get
            {
                return ellaRixConfig.ShouldShowEllaRix (
                    EllaRixConfig.EntryPoint.Banner, environmentConfig.Config.platform);
            }
        }

        private string EllaRixBannerAdUnitId
        {
            get
            {
                return ellaRixConfig.GetAdUnitIdForEnvironment (
                    EllaRixConfig.EntryPoint.Banner, environmentConfig.Config);
            }
        }

        public void Init()
        {
            ellaRixConfig = configService.Get<EllaRixConfig> ();
            if (!IsEnabled)
            {
                return;
            }
            MoPubPluginLoader.RegisterBannerAdUnitId (EllaRixBannerAdUnitId);
            MoPubManager.onAdFailedEvent += DispatchBannerFailed;
            MoPubManager.onAdLoadedEvent += DispatchBannerLoaded;
        }

        [Cleanup]
        public void Cleanup()
        {
            // Mirrors the check in Init, because the handlers were only added when the banner was
            // enabled.
            if (!IsEnabled)
            {
                return;
            }
            MoPubManager.onAdFailedEvent -= DispatchBannerFailed;
            MoPubManager.onAdLoadedEvent -= DispatchBannerLoaded;
        }

        public void CreateBanner()
        {
            if (IsEnabled)
            {
                MoPub.createBanner (EllaRixBannerAdUnitId, MoPubAdPosition.Centered);
            }
        }

        public void ShowBanner()
        {
            if (IsEnabled)
            {
                MoPub.showBanner (EllaRixBannerAdUnitId, true);
            }
        }

        public void DestroyBanner()
        {
            if (IsEnabled)
            {
                MoPub.destroyBanner (EllaRixBannerAdUnitId);
            }
        }

        /// <summary>
        /// The banner height and the error message from MoPub are dropped; listeners only learn
        /// whether loading succeeded or failed.
        /// </summary>
        private void DispatchBannerLoaded(float height)
        {
            if (OnBannerLoaded != null)
            {
                OnBannerLoaded ();
            }
        }

        private void DispatchBannerFailed(string errorMsg)
        {
            if (OnBannerFailed != null)
            {
                OnBannerFailed ();
            }
        }
    }
}
