/*
 * Cursor service that accepts every call and does nothing.
 */
using UnityEngine;

namespace PearlsPeril.Cursor {
    public class DummyCustomMouseCursorService : ICustomMouseCursorService {
        public void SetCursor(CustomCursorType type) {}
        public void SetOverrideCursor(CustomCursorType overrideCursorType) {}
        public void DisableOverrideCursor() {}
    }
}
