/*
 * Static locator holding the shared runtime implementations of screen, coroutines, resources,
 * time, random, JSON, device, scene manager and logs. Static field initializers create them. The
 * fields are public and not readonly, so any of them can be replaced at runtime.
 */
namespace PearlsPeril.Shared
{
    using Logging;
    using Alsanor.Coroutines;
    using Alsanor.UguiExtensions.UnityResources;
    using Alsanor.UnityFramework;

    public static class PPAdapters
    {
        public static IScreen Screen = GetScreen();
        public static IWooroutineRunner Routines = new WooroutineRunner();
        public static IUnityResources Resources = new UnityResources();
        public static IPPTime Time = new PPTime();
        /// <summary>
        /// Seeded from a new Guid's hash, so the random sequence differs from run to run.
        /// </summary>
        public static IRandom Random = new SystemRandom(System.Guid.NewGuid().GetHashCode());
        public static IJsonParser Json = new JsonDotNetNodeParser();
        public static IDevice Device = GetDevice();
        public static ISceneManager SceneManager = GetSceneManager();
        public static ILogs Logs = new Logs();

        private static IScreen GetScreen()
        {
            return new RuntimeScreen();
        }

        private static IDevice GetDevice()
        {
            return new MobileDevice();
        }

        private static ISceneManager GetSceneManager()
        {
            return new WooSceneManager();
        }
    }
}
