/*
 * Unity asset listing cursor setups by type, with textures, cursor mode, lock mode and a hotspot
 * that defaults to zero.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PearlsPeril.Cursor {
    [System.Serializable]
    public class CustomCursorConfigs : ScriptableObject {
        public List<CustomCursorConfig> cursors;
    }

    [System.Serializable]
    public class CustomCursorConfig {
        public CustomCursorType type;
        public Texture2D[] textures;
        public CursorMode mode;
        public CursorLockMode lockMode;
        public Vector2 hotSpot = Vector2.zero;
    }
}
