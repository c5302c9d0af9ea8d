/*
 * Declares the island input receiver, which combines Unity's click and drag handler interfaces
 * with a post-injection hook, a selection call from the panel info bubble and an IsoItem drag
 * flag.
 */
namespace PearlsPeril.Island
{
    using UnityEngine.EventSystems;

    public interface IIslandInteractionDelegator : IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler
    {
        void OnPostInjection();
	    void HandleItemSelectedFromPanelInfoBubble(IsoItem isoItem);
	    bool IsDraggingIsoItem { get; }
	}
}
