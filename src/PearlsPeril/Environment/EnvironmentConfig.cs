/*
 * Holds per-build environment settings as a ScriptableObject asset: platform and build
 * identifiers, backend and tracking endpoints, store and service keys, achievement id pairs, and
 * WebGL options. Load reads the asset by NAME through the PPAdapters resource loader. The boolean
 * properties compare the stored strings against fixed environment and platform names.
 */
using UnityEngine;
using PearlsPeril.Shared;

namespace PearlsPeril.Environment
{
	[System.Serializable]
	public class EnvAchievement
	{
		public string globalId;
		public string gameServiceId;
	}


    [System.Serializable]
    public class AdjustSDKSigningKey
    {
        public long secretID;
        public long info1;
        public long info2;
        public long info3;
        public long info4;
    }

	public class EnvironmentConfig : ScriptableObject
	{
		/// <summary>
		/// Asset name passed to Load; the resource must be saved under this name.
		/// </summary>
		public const string NAME = "EnvironmentConfig";

		public string platform;
        public string buildTarget;
        public string scriptingDefineSymbols;
        public string sbsEnvironment;
        public string developerTeam;
        public string signingIdentity;
        public string provisioningProfile;
        public string sbsId;
        public string bundleId;
        public string fbNamespace;
        public string fbAppId;
        public string backendUrl;
        public string pingAddress;
        public string trackingPlatform;
        public string trackingUrl;
		public string storeRatingUrl;
		public string storePublicKey;
		public string googlePlayServicesId;
		public EnvAchievement[] achievements;

		public int webGLOptimizationLevel = 2;
		public bool webGLDevelopmentBuild;
		public string helpshiftApiKey;
		public string helpshiftAppId;
		public string firebaseApiSenderId;
        public AdjustSDKSigningKey adjustSDKSigningKey;

		public static EnvironmentConfig Load()
		{
			return PearlsPeril.Shared.PPAdapters.Resources.Load<EnvironmentConfig>( NAME );
		}

		public bool IsCI
		{
			get{ return sbsEnvironment == "ci"; }
		}

		public bool IsStaging
		{
			get{ return sbsEnvironment == "staging"; }
		}
			
		public bool IsProduction
		{
			get{ return sbsEnvironment == "production"; }
		}

		public bool IsAndroidGoogle
		{
			get{ return platform == "android"; }
		}

		public bool IsAndroidAmazon
		{
			get{ return platform == "android_amazon"; }
		}

		public bool IsIPhone
		{
			get{ return platform == "iphone"; }
		}

		public bool IsIPad
		{
			get{ return platform == "ipad"; }
		}

		public bool IsWebGL
		{
			get{ return platform == "webgl"; }
		}

		public static bool IsRunningIOS()
		{
			// Checks the running player rather than the configured platform, and returns false
			// outside play mode. In the editor these can therefore differ from IsIPhone and the
			// other configured checks.
			return Application.isPlaying && Application.platform == RuntimePlatform.IPhonePlayer;
		}

		public static bool IsRunningAndroid()
		{
			return Application.isPlaying && Application.platform == RuntimePlatform.Android;
		}

		public static bool IsRunningWebGL()
		{
			return Application.isPlaying && Application.platform == RuntimePlatform.WebGLPlayer;
		}
	}
}
