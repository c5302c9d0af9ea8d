/*
 * Adds a helper that sets a transform to the same scale on all three axes.
 */
using UnityEngine;

namespace PearlsPeril.HOScene{
    public static class TransormExtensions {
        public static void SetScale(this Transform t, float scale)
        {
            t.localScale = Vector3.one * scale;
        }
    }
}
