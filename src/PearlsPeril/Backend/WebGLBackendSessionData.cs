/*
 * Plain data classes with public fields and no behavior. WebGLBackendSessionData holds the user,
 * session and install values and nests a WebGLBackendManifestData with service URLs and hosts.
 */
using System.Security.Cryptography;
using UnityEngine;

namespace PearlsPeril.Backend
{
    public class WebGLBackendSessionData
    {
        public string user_id;
        public string access_token;
        public int user_badges = 0;
        public bool first_session;
        public bool new_install;
        public string locale;
        public string session_id;
        public int days_since_install = 0;
        public int session_count;
        public int last_session_length = 0;
        public string webglVersion;
        public WebGLBackendManifestData manifest;
        public string tracking_sid;
    }

    public class WebGLBackendManifestData
    {
        public string patched_config_url;
        public string polly_url;
        public string magic_8_ball_host;
        public string sbs_assets_fallback_host;
        public string sbs_manifest_primary_url;
        public string sbs_manifest_secondary_url;
        /// <summary>
        /// The manifest has its own session_id, locale and days_since_install beside the outer
        /// object's fields, and nothing here keeps the two in step.
        /// </summary>
        public string session_id;
        public int transaction_id;
        public int days_since_install = 0;
        public bool buyer;
        public string locale;
        public string gift_code;
    }
}
