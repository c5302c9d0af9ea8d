/*
 * Shows or hides a set of inspector-assigned UI images according to the current theme. Awake
 * injects the theme service and subscribes to its theme-changed event, OnEnable applies the theme
 * once, and OnDestroy removes the subscription. If the default theme is active, or no service is
 * present, every image is deactivated. Otherwise each image gets the UI sprite named after its
 * position, full alpha, and is activated.
 */
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Theme
{
    public class ThemeUi : ContextBehaviour
    {
        [SerializeField] private ThemeItem[] themeItems;

        [Inject] public ThemeService themeService;

        #region Unity lifecycle

        private void Awake()
        {
            Context.Inject(this);
            themeService.themeChanged.AddListener(ApplyTheme);
        }

        private void OnEnable()
        {
            ApplyTheme();
        }

        private void OnDestroy()
        {
            themeService.themeChanged.RemoveListener(ApplyTheme);
        }

        #endregion

        private void ApplyTheme()
        {
            // A missing service is handled the same way as the default theme, so the images are
            // hidden rather than themed.
            if (themeService == null || themeService.IsDefaultTheme())
            {
                DisableThemeUiObjects();
            }
            else
            {
                ChangeUiToCurrentTheme();
            }
        }

        private void DisableThemeUiObjects()
        {
            foreach (var item in themeItems)
            {
                item.uiImage.gameObject.SetActive(false);
            }
        }

        private void ChangeUiToCurrentTheme()
        {
            foreach (var item in themeItems)
            {
                var image = item.uiImage;

                // Unity's implicit bool on an Object skips slots that are unassigned or whose
                // Image has been destroyed.
                if (image)
                {
                    image.SetSprite(themeService.GetThemeSprite(GetImageName(item.position), ThemeType.UI));
                    image.SetAlpha(1);
                    image.gameObject.SetActive(true);
                }
            }
        }

        private string GetImageName(ThemeItem.Position position)
        {
            // The enum name lowercased is the sprite key, e.g. Position.TopLeft gives "topleft"
            // and Position.Background gives "background".
            return position.ToString().ToLowerInvariant();
        }

        [System.Serializable]
        private class ThemeItem
        {
            public enum Position
            {
                Top,
                Bottom,
                Left,
                Right,
                TopLeft,
                TopRight,
                BottomLeft,
                BottomRight,
                Background
            }

            public Image uiImage;
            public Position position;
        }
    }
}
