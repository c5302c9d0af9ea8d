/*
 * Declares caret positions (None, Left, Right) and a normal or reverse vertex sorting order.
 */
using UnityEngine;


namespace TMPro
{
    public enum CaretPosition
    {
        None,
        Left,
        Right
    }

    public enum VertexSortingOrder
    {
        Normal,
        Reverse
    }
}
