/*
 * Declares a readable and writable fullscreen flag.
 */
namespace PearlsPeril.Shared
{
    public interface IScreen
    {
        bool IsFullscreen { set; get; }
    }
}
