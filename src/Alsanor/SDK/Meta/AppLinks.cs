// DO NOT MODIFY THIS FILE. ASSETS ARE UPDATED AUTOMATICALLY

namespace Alsanor.SDK.Meta
{
    /// <summary>
    /// Holds the name and version strings of the AppLinks SDK.
    /// </summary>
    public static class AppLinks
    {
        public static readonly string name = "AppLinks";
        public static readonly string version = "0.0.15";
    }
}
