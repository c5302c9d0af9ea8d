/*
 * Holds one page's first and last character index plus its ascender, baseline and descender.
 */
using UnityEngine;

namespace TMPro
{
    public struct TMP_PageInfo
    {   
        // Public variables
        public int firstCharacterIndex;
        public int lastCharacterIndex;
        public float ascender;
        public float baseLine;
        public float descender;
    }
}
