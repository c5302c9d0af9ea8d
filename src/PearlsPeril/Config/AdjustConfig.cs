/*
 * Holds tracking settings per platform key and picks the set for the running device. Platform
 * checks run in a fixed order, with Amazon before Google Android and iPad before iPhone. A device
 * matching several flags therefore gets the first match.
 */
using System;
using System.Collections.Generic;
using PearlsPeril.Environment;

namespace PearlsPeril.Config
{
    [Serializable]
    public class AdjustConfig
    {
        public Dictionary<string, PlatformSpecificConfig> platformSpecificConfig;

        const string PLATFORM_SPECIFIC_CONTENT_KEY_ANDROID = "android";
        const string PLATFORM_SPECIFIC_CONTENT_KEY_KINDLE = "android_amazon";
        const string PLATFORM_SPECIFIC_CONTENT_KEY_IPHONE = "ios_iphone";
        const string PLATFORM_SPECIFIC_CONTENT_KEY_IPAD = "ios_ipad";

        public PlatformSpecificConfig GetConfigForCurrentPlatform(EnvironmentConfig environmentConfig)
        {
            PlatformSpecificConfig platformConfig = null;

            // Each branch indexes the dictionary directly, so a missing key throws
            // KeyNotFoundException; if no flag matches, null is returned.
            if (environmentConfig.IsAndroidAmazon)
            {
                platformConfig = platformSpecificConfig[PLATFORM_SPECIFIC_CONTENT_KEY_KINDLE];
            }
            else if (environmentConfig.IsAndroidGoogle)
            {
                platformConfig = platformSpecificConfig[PLATFORM_SPECIFIC_CONTENT_KEY_ANDROID];
            }
            else if (environmentConfig.IsIPad)
            {
                platformConfig = platformSpecificConfig[PLATFORM_SPECIFIC_CONTENT_KEY_IPAD];
            }
            else if (environmentConfig.IsIPhone)
            {
                platformConfig = platformSpecificConfig[PLATFORM_SPECIFIC_CONTENT_KEY_IPHONE];
            }
            
            return platformConfig;
        }

        /// <summary>
        /// An app token followed by one string per tracked event, read by name from the
        /// deserialized config.
        /// </summary>
        public class PlatformSpecificConfig
        {
            public string appToken;
            
            public string facebookLogin;

            public string funnelOpenScenebrowser;

            public string funnelPlayEntranceScene;

            public string purchase;

            public string startedAdventureClub;

            public string watchedVideo;

            public string sceneEndChapterTwoFirstScene;

            public string gained100PestigeInOneSession;
    }
    }
}
