/*
 * Holds a fullscreen flag in memory without changing the real display.
 */
namespace PearlsPeril.Shared
{
    public class EditorScreen : IScreen
    {
        public bool IsFullscreen { get; set; }
    }
}
