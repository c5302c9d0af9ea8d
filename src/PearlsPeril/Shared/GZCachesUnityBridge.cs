/*
 * Exposes one static, parameterless method callable without creating an instance.
 */
using PearlsPeril.Shared;

namespace PearlsPeril.Shared
{
    public static class GZCachesUnityBridge
    {
        public static void ClearAllCachesInBackground()
        {
        }
    }
}
