/*
 * Lists the login kinds: none, device or Facebook.
 */
namespace PearlsPeril.Shared
{
    public enum LoginPlatform {
        None,
        Device,
        Facebook
    }
}
