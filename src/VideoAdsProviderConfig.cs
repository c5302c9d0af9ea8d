/*
 * Holds video ad provider app ids and security tokens under platform keys. On CI the method
 * returns a fresh config filled with fixed strings. Otherwise it returns the entry under the
 * android key, or, when that key is absent, a shared fallback whose fields all read
 * "unrecognizedPlatform".
 */
using System.Collections.Generic;
using PearlsPeril.Environment;

public class VideoAdsProviderConfig : Dictionary<string, VideoAdsProviderConfig.PlatformSpecificConfig> {
    public const string PLATFORM_SPECIFIC_CONTENT_KEY_ANDROID = "android";
    public const string PLATFORM_SPECIFIC_CONTENT_KEY_ANDROID_AMAZON = "android_amazon";
    public const string PLATFORM_SPECIFIC_CONTENT_KEY_IOS = "ios";

    private readonly PlatformSpecificConfig fyberEmptyConfig = new PlatformSpecificConfig {
        appIdPhone = "unrecognizedPlatform",
        appIdTablet = "unrecognizedPlatform",
        securityTokenPhone = "unrecognizedPlatform",
        securityTokenTablet = "unrecognizedPlatform"
    };

    public PlatformSpecificConfig GetConfigForCurrentPlatformOrEmptyConfig(EnvironmentConfig environmentConfig) {
        // The CI check comes first, so on CI the dictionary contents are ignored.
        if (environmentConfig.IsCI) {
            return GetTestConfigForCurrentPlatform();
        }

        // Only the android key is looked up; this method never reads the ios and android_amazon
        // constants.
        if (this != null && ContainsKey(PLATFORM_SPECIFIC_CONTENT_KEY_ANDROID)) {
            return this[PLATFORM_SPECIFIC_CONTENT_KEY_ANDROID];
        }
        return fyberEmptyConfig;
    }

    private PlatformSpecificConfig GetTestConfigForCurrentPlatform() {
        // A new object is built on every call, so changes a caller makes do not affect later
        // calls.
        PlatformSpecificConfig testConfig = new PlatformSpecificConfig();
        testConfig.appIdPhone = "YOUR_FYBER_APP_ID";
        testConfig.appIdTablet = "YOUR_FYBER_APP_ID";
        testConfig.securityTokenPhone = "YOUR_FYBER_SECURITY_TOKEN";
        testConfig.securityTokenTablet = "YOUR_FYBER_SECURITY_TOKEN";
        return testConfig;
    }

    public class PlatformSpecificConfig {
        public string adPartner;
        public string appIdPhone;
        public string appIdTablet;
        public string securityTokenPhone;
        public string securityTokenTablet;
    }
}
