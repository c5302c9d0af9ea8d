using System;

namespace TMPro
{
    /// <summary>
    /// Serializable so the font pair can be set in the Inspector.
    /// </summary>
    [Serializable]
    public struct TMP_FontWeights
    {
        /// <summary>
        /// The TextMeshPro Font Asset with Regular type face.
        /// </summary>
        public TMP_FontAsset regularTypeface;

        /// <summary>
        /// The TextMeshPro Font Asset with Italic type face.
        /// </summary>
        public TMP_FontAsset italicTypeface;
    }
}
