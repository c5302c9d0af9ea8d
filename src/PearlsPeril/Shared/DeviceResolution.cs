/*
 * String identifiers for high- and standard-definition resolution variants.
 */
namespace PearlsPeril.Shared
{
    public static class DeviceResolution
    {
        public const string HD_RESOLUTION_ID = "hd";
        public const string SD_RESOLUTION_ID = "sd";
    }
}
