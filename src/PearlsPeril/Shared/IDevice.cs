/*
 * Declares the device's resolution identifier and a large-device check.
 */
namespace PearlsPeril.Shared
{
    public interface IDevice
    {
        string Resolution { get; }
        bool IsLargeDevice();
    }
}
