/*
 * Graphic that clears its mesh on every rebuild, so it draws no geometry.
 */
using UnityEngine.UI;

public class DummyGraphic : Graphic
{
    protected override void OnPopulateMesh(VertexHelper vh)
    {
        vh.Clear();
    }
}
