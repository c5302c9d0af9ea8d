/*
 * Holds a per-platform map of fallback click URLs for the banner.
 */
using System.Collections.Generic;

namespace PearlsPeril.Config
{
    public class EllaRixBannerConfig
    {
        public Dictionary<string, string> platform_specific_fallback_click_urls;
    }
}
