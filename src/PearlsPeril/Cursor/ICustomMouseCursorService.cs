/*
 * Declares the mouse cursor kinds and a service that sets a cursor and sets or clears an override
 * cursor.
 */
namespace PearlsPeril.Cursor {
    using System;

    /// <summary>
    /// Members have implicit values 0 to 2 in declared order.
    /// </summary>
    [Serializable]
    public enum CustomCursorType {
        Default,
        Loading,
        Select,
    }

    public interface ICustomMouseCursorService {
        void SetCursor(CustomCursorType type);
        void SetOverrideCursor(CustomCursorType overrideCursorType);
        void DisableOverrideCursor();
    }
}
