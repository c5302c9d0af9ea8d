/*
 * Declares a handler that picks the CustomCursorType to show for a given pointer event.
 */
namespace PearlsPeril.EventSystems {
    using PearlsPeril.Cursor;
    using UnityEngine.EventSystems;

    public interface ICursorHandler {
        CustomCursorType GetDesiredCursor(PointerEventData eventData);
    }
}
