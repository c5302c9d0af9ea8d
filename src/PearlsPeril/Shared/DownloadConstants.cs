/*
 * Fixed download host and manifest URLs, primary and fallback. IBootstrapModel exposes properties
 * with the same roles.
 */
namespace PearlsPeril.Shared 
{
    public static class DownloadConstants
    {
        public const string SBS_FALLBACK_CDN_HOST = "cdn-sbs1.example";
        public const string SBS_PRIMARY_MANIFEST_URL = "https://cdn-sbs-manifest.example/assets";
        public const string SBS_FALLBACK_MANIFEST_URL = "https://cdn-sbs-manifest1.example/assets";
    }
}
