/*
 * Declares access to the tween settings used for popups.
 */
namespace PearlsPeril.Shared
{
    public interface IPopupConfiguration
    {
        PopupTweenConfig TweenConfig { get; }
    }
}
