/*
 * Records a tag attribute's start index, length and hash code.
 */
using UnityEngine;


namespace TMPro
{
    public struct TagAttribute
    {
        public int startIndex;
        public int length;
        public int hashCode;
    }
}
