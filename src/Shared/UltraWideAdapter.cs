/*
 * Detects screens wider than 1.8:1. On such screens, it changes the CanvasScaler on the same
 * object so the reference height is 16:9 of the reference width and scaling follows height.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Shared
{
    [DisallowMultipleComponent]
    [RequireComponent(typeof(CanvasScaler))]
    public class UltraWideAdapter : MonoBehaviour
    {
        #region FIELDS
        private const float MINIMUM_RATIO = 1.8f;
        /// <summary>
        /// The ratio is computed once and shared by every instance and caller, so later resolution
        /// changes are not picked up.
        /// </summary>
        private static bool cached;
        private static bool isUltraWideScreen;
        #endregion

        #region PROPERTIES
        public static bool IsUltraWideScreen
        {
            get
            {
                if (!cached)
                {
                    // Example: 2560x1080 gives about 2.37, which counts as ultra-wide; 1920x1080
                    // gives about 1.78, which does not.
                    isUltraWideScreen = Screen.width / (float)Screen.height > MINIMUM_RATIO;
                    cached = true;
                }

                return isUltraWideScreen;
            }
        }
        #endregion

        #region METHODS
        private void Awake()
        {
            if (IsUltraWideScreen)
            {
                CanvasScaler canvasScaler = GetComponent<CanvasScaler>();

                Vector2 referenceResolution = canvasScaler.referenceResolution;
                // Example: a 1920x1200 reference resolution becomes 1920x1080.
                float height = referenceResolution.x * 9f / 16f;

                Vector2 newResolution = new Vector2(referenceResolution.x, height);
                canvasScaler.referenceResolution = newResolution;
                // Matching height fully sizes the UI by screen height, so the extra screen width
                // widens the canvas instead of shrinking the content.
                canvasScaler.matchWidthOrHeight = 1f;
            }
        }
        #endregion
    }
}
