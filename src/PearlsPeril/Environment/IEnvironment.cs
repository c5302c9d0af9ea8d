/*
 * Defines string ids for server environments and platforms, and an environment service that is set
 * up from an EnvironmentConfig and checks the current environment and platform. The constants
 * supply strings that can be passed to IsEnvironment and IsPlatform.
 */
namespace PearlsPeril.Environment {

    public static class SBSEnvironment {
        public const string CI = "ci";
        public const string Staging = "staging";
        public const string Production = "production";
    }

    public static class Platform {

        public const string iPhone = "iphone";
        public const string iPad = "ipad";
        /// <summary>
        /// Android has two ids here, one for the Google build and one for the Amazon build.
        /// </summary>
        public const string AndroidGoogle = "android";
        public const string AndroidAmazon = "android_amazon";
        public const string WebGL = "webgl";

        /// <summary>
        /// Returns false on every call and reads nothing from the device.
        /// </summary>
        public static bool isJailbroken() { return false; }
    }

    public interface IEnvironment {
        void Init(EnvironmentConfig config);
        bool IsEnvironment(string environmentId);
        bool IsPlatform(string platformId);

        string Platform { get; }
        string EnvironmentId { get; }
        EnvironmentConfig Config { get; }
    }
}
