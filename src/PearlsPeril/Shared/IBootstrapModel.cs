/*
 * Declares the store of bootstrap results: config, websocket, prediction and manifest URLs,
 * forced-update and authentication flags, the fallback download host, system language and
 * per-service status maps. StoreBootstrapResponse fills it from a BootstrapResponse, and
 * needsForcedUpdate defaults to false. SystemLanguage is its only writable property.
 */
using System.Collections.Generic;
using PearlsPeril.Backend;

namespace PearlsPeril.Shared
{

    public interface IBootstrapModel
    {
        string ConfigBackendUrl { get; }
        string WebSocketBackendUrl { get; }
        string Magic8BallUrl { get; }

        string SbsManifestPrimaryUrl { get; }
        string SbsManifestFallbackUrl { get; }
        
        bool NeedsForcedUpdate { get; }
        bool UseOldAuthentication { get; }
        string SbsAssetDownloadFallbackHost { get; }
        AlsanorSystemLanguage SystemLanguage { get; set; }
        Dictionary<string, Dictionary<string, string>> ServiceStatus { get; }
        void StoreBootstrapResponse(BootstrapResponse response, bool needsForcedUpdate = false);
        
        bool HasServiceStatusMessage { get; }
    }
}
