using System.Collections.Generic;
using PearlsPeril.Environment;
#if UNITY_ANDROID || UNITY_EDITOR
#endif

namespace PearlsPeril.Config
{
	public class InterstitialsConfig
	{
		private const string PLATFORM_SPECIFIC_CONTENT_KEY_ANDROID = "android";
		private const string PLATFORM_SPECIFIC_CONTENT_KEY_KINDLE = "android_amazon"; //same as android.
		private const string PLATFORM_SPECIFIC_CONTENT_KEY_IOS = "ios";

		public class PlatformSpecificConfig
		{
			public int timeBetweenInterstitialsInHours;
			public int maxInterstitialsPerDay;
			public int daysSinceLastPurchase;
			public int enableUpToBuyerSegment;
			public int unlockedChapter;
			public string adUnitPhone;
			public string adUnitTablet;
		}

		private readonly PlatformSpecificConfig emptyConfig = new PlatformSpecificConfig
		{
			timeBetweenInterstitialsInHours = -1,
			maxInterstitialsPerDay = -1,
			daysSinceLastPurchase = -1,
			enableUpToBuyerSegment = -1,
			unlockedChapter = -1,
			adUnitPhone = string.Empty,
			adUnitTablet = string.Empty
		};

		public Dictionary<string, PlatformSpecificConfig> platformSpecificConfig;

		public PlatformSpecificConfig GetConfigForCurrentPlatform(EnvironmentConfig environmentConfig)
		{
			if (platformSpecificConfig != null && platformSpecificConfig.ContainsKey(PLATFORM_SPECIFIC_CONTENT_KEY_ANDROID))
			{
				return platformSpecificConfig[PLATFORM_SPECIFIC_CONTENT_KEY_ANDROID];
			}
			return emptyConfig; //default to returning an empty config for now.
		}

		private PlatformSpecificConfig GetTestConfigForCurrentPlatform()
		{
			PlatformSpecificConfig testConfig = new PlatformSpecificConfig();
			
			testConfig.timeBetweenInterstitialsInHours = 3;
			testConfig.maxInterstitialsPerDay = 3;
			testConfig.daysSinceLastPurchase = 3;
			testConfig.enableUpToBuyerSegment = 1;
			testConfig.unlockedChapter = 1;
			testConfig.adUnitPhone = "YOUR_PHONE_AD_UNIT_ID";
			testConfig.adUnitTablet = "YOUR_TABLET_AD_UNIT_ID";
			
			return testConfig;
		}
	}
}
