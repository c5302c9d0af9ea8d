/*
 * Pairs a localization key with an optional uppercase variant and picks one of them on request.
 */
namespace PearlsPeril.Localization
{
    public class PlatformLocaKeys
    {
        private readonly string key;
        private readonly string upperKey;

        public PlatformLocaKeys(string key, string upperKey = null)
        {
            this.key = key;
            this.upperKey = upperKey;
        }

        public string GetKey(bool isUpper = false)
        {
            // Falls back to the plain key when no upper key was given, so a one-argument instance
            // gives its key either way.
            return isUpper && upperKey != null ? upperKey : key;
        }

        public static readonly PlatformLocaKeys INTERACT = new PlatformLocaKeys("interact.mobile", "interact.mobile.capitalize");
    }
}
