/*
 * Serializable pairing of an aspect ratio with a reference size and a row count that defaults to
 * one.
 */
using System;
using UnityEngine;

namespace Shared.UI
{
    [Serializable]
    public class AspectEntry
    {
        public Vector2 aspectRatio;
        public Vector2 referenceSize;
        public int numRows = 1;
		
        public float Aspect {
            get {
                // Width over height, so (16, 9) gives about 1.78. A zero y gives infinity or NaN,
                // not an exception.
                return aspectRatio.x / aspectRatio.y;
            }
        }
		
        public override string ToString ()
        {
            return string.Format ("[AspectEntry: aspectRatio={0}, referenceSize={1}]", aspectRatio.ToString (), referenceSize.ToString ());
        }
    }
}
