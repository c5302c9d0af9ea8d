/*
 * On large devices, sizes the grid cells so that maxRows rows fill this RectTransform's height
 * after padding, row spacing and an optional scrollbar height. Each cell's width is its height
 * divided by 1.41, and the grid is anchored to the upper left.
 */
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace Shared.UI
{
    [RequireComponent(typeof(GridLayoutGroup))]
    public class GridLayoutResizer : MonoBehaviour
    {
        [SerializeField]
        int maxRows;
        [SerializeField]
        RectTransform scrollbarRectTransform;

        public void CalcCellSize()
        {
            // On other devices it returns without changes, so the grid keeps the sizes set in the
            // inspector.
            if (!PearlsPeril.Shared.PPAdapters.Device.IsLargeDevice())
                return;

            var rect = (RectTransform)transform;

            var height = rect.rect.height;

            var grid = GetComponent<GridLayoutGroup>();

            var padding = grid.padding;

            var verticalSpaceBetweenCells = grid.spacing.y * (maxRows - 1);

            var topAndBottomPaddings = padding.top + padding.bottom;

            var scrollbarHeight = (scrollbarRectTransform == null) ? 0 : scrollbarRectTransform.rect.height;

            var maxHeightPossible = height - topAndBottomPaddings - verticalSpaceBetweenCells - scrollbarHeight;
            // Example: height 1000, padding 20 + 20, spacing.y 10, maxRows 3 and no scrollbar
            // leave 940, so cells are about 313.3 tall and 222.2 wide.
            var maxCellHeight = maxHeightPossible / maxRows;


            var phiSqrt2 = 1.41f;
            var maxCallWitdh = maxCellHeight / phiSqrt2;

            grid.startCorner = GridLayoutGroup.Corner.UpperLeft;
            grid.constraintCount = maxRows;
            grid.cellSize = new Vector2(maxCallWitdh, maxCellHeight);
            grid.childAlignment = TextAnchor.UpperLeft;
        }
    }
}
