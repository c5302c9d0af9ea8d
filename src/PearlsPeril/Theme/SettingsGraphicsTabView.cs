/*
 * Shows or hides the graphics settings tab once, when it wakes. The tab stays active if the
 * high-quality graphics feature is enabled or a theme other than the default is in use.
 */
using PearlsPeril.GameState;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Theme
{
    public class SettingsGraphicsTabView : ContextBehaviour
    {
        [Inject] public IFeaturesService featuresService;
        [Inject] public ThemeService themeService;
        
        private void Awake()
        {
            Context.Inject(this);
            bool active = featuresService.IsFeatureEnabled(FeatureType.HIGH_QUALITY_GRAPHICS) || !themeService.IsDefaultTheme();
            // The tab deactivates its own GameObject, so it stays hidden until something else
            // activates it.
            gameObject.SetActive(active);
        }
    }
}
