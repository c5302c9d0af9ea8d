/*
 * Extension that sets a transform's local scale equally on all three axes.
 */
using UnityEngine;

namespace PearlsPeril.HOScene
{
    public static class TransformExtensions
    {
        public static void SetScale(this Transform t, float scale)
        {
            t.localScale = Vector3.one * scale;
        }
    }
}
