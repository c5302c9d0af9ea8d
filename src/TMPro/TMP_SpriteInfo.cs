/*
 * Stores the sprite, character and vertex indices for one sprite.
 */
using UnityEngine;

namespace TMPro
{
    public struct TMP_SpriteInfo
    {
        // Public variables
        public int spriteIndex;
        public int characterIndex;
        public int vertexIndex;
    }
}
