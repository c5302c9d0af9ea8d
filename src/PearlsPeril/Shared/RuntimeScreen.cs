/*
 * Reads and writes Unity's real fullscreen flag through IScreen.
 */
namespace PearlsPeril.Shared
{
    public class RuntimeScreen : IScreen
    {
        public bool IsFullscreen { get { return UnityEngine.Screen.fullScreen;} set { UnityEngine.Screen.fullScreen = value; } }
    }
}
