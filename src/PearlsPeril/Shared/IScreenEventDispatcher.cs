/*
 * Declares signals for resize, which carry two ints, and for fullscreen changes, which carry a
 * bool.
 */
namespace PearlsPeril.Shared
{
    using Alsanor.Signals;

    public interface IScreenEventDispatcher
    {
        PPSignal<int, int> OnResize { get; }

        PPSignal<bool> OnFullscreen { get; }
    }
}
