/*
 * Declares a renderer that holds a settable IIsoPopupPanel and has a Render call.
 */
namespace PearlsPeril.Island
{
    public interface IIsoPanelRenderer
    {
        IIsoPopupPanel IsoPanel { get; set; }
        void Render();
    }
}
