/*
 * On ultra-wide screens, narrows a configured box to 93% of this canvas's width and keeps the
 * box's height. It runs one frame after Start, once UltraWideAdapter's scaler changes have resized
 * the canvas, and does nothing on other screens.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Shared
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(CanvasScaler))]
    public class UltraWideUiConstrainAdapter : MonoBehaviour
    {
        #region FIELDS
        [SerializeField] private RectTransform constrainBoxRectTransform;

        private const float UW_CONSTRAIN_BOX_SCALE_FACTOR = 0.93f;
        #endregion
        
        #region METHODS
        private IEnumerator Start()
        {
            if (UltraWideAdapter.IsUltraWideScreen)
            {
                yield return null; // We need to wait a frame (after anchoring ultra-wide to normal)
                ApplyConstrains();
            }
        }

        private void ApplyConstrains()
        {
            // On the canvas root, sizeDelta is the canvas size in reference units. For example, a
            // width of 2560 gives a box 2380.8 wide.
            float width = ((RectTransform)this.transform).sizeDelta.x;
            Vector2 constrainSizeDelta = constrainBoxRectTransform.sizeDelta;
            float newWidth = width * UW_CONSTRAIN_BOX_SCALE_FACTOR;
            constrainBoxRectTransform.sizeDelta = new Vector2(newWidth, constrainSizeDelta.y);
        }
        #endregion                        
    }
}
