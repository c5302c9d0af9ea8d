/*
 * Holds the values from the bootstrap response. StoreBootstrapResponse is the only member that
 * writes them, overwriting all of them at once. Two getters supply defaults: the application
 * language when no system language was set, and a fixed CDN host when the stored fallback host is
 * null or empty.
 */
namespace PearlsPeril.Shared
{
    using Alsanor.MinMVC;
    using System.Collections.Generic;
    using UnityEngine;
    using PearlsPeril.Backend;
    using PearlsPeril.GameState;
    using PearlsPeril.Logging;

    public class BootstrapModel : IBootstrapModel
    {
        /// <summary>
        /// Nullable so that "never set" can be told apart from any real language; the getter falls
        /// back only when it is null.
        /// </summary>
        private AlsanorSystemLanguage? systemLanguage;
        private string sbsAssetDownloadFallbackHost;

        public BootstrapModel() { }

        public string ConfigBackendUrl { get; private set; }
        public string WebSocketBackendUrl { get; private set; }
        public string Magic8BallUrl { get; private set; }
        public string SbsManifestPrimaryUrl { get; private set; }
        public string SbsManifestFallbackUrl { get; private set; }
        public bool NeedsForcedUpdate { get; private set; }
        public bool UseOldAuthentication { get; private set; }
        public Dictionary<string, Dictionary<string, string>> ServiceStatus { get; private set; }

        public AlsanorSystemLanguage SystemLanguage
        {
            get { return systemLanguage ?? AlsanorSystemLanguageExtensions.ApplicationLanguage(); }
            set { systemLanguage = value; }
        }

        public string SbsAssetDownloadFallbackHost
        {
            get { return string.IsNullOrEmpty(sbsAssetDownloadFallbackHost) ? "cdn-assets.example" : sbsAssetDownloadFallbackHost; }
            private set { sbsAssetDownloadFallbackHost = value; }
        }

        /// <summary>
        /// True only when the response included a non-null status dictionary with at least one key.
        /// </summary>
        public bool HasServiceStatusMessage { get { return ServiceStatus != null && ServiceStatus.Keys.Count > 0; } }

        /// <summary>
        /// Overwrites every field, including ones the response leaves null. needsForcedUpdate comes
        /// from the caller, not from the response.
        /// </summary>
        public void StoreBootstrapResponse(BootstrapResponse response, bool needsForcedUpdate = false)
        {
            ConfigBackendUrl = response.patched_config_url;
            WebSocketBackendUrl = response.polly_url;
            Magic8BallUrl = response.magic_8_ball_host;

            SbsManifestPrimaryUrl = response.sbs_manifest_primary_url;
            SbsManifestFallbackUrl = response.sbs_manifest_secondary_url;
            // A null or empty host stored here still reads back as the default through the getter.
            SbsAssetDownloadFallbackHost = response.sbs_assets_fallback_host;

            NeedsForcedUpdate = needsForcedUpdate;
            UseOldAuthentication = response.use_old_authentication;
            ServiceStatus = response.service_status;
        }
    }
}
