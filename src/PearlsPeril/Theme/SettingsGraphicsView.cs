/*
 * Shows cloud and water quality toggles when the high-quality graphics feature is enabled, and
 * applies changes to the island scene. Start reads the saved graphics prefs, shows or hides both
 * toggle containers, and sets each toggle from whether its quality is High. Each change saves High
 * or Low, then updates the matching part of the loaded island scene.
 */
using PearlsPeril.GameState;
using Alsanor.UnityFramework;
using PearlsPeril.Island;
using PearlsPeril.Island.Regions;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.Serialization;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Theme
{
    public class SettingsGraphicsView : ContextBehaviour
    {
        [SerializeField] private GameObject cloudsToggleContainer;
        [SerializeField] private Toggle cloudsToggle;
        [SerializeField] private GameObject waterToggleContainer;
        [SerializeField] private Toggle waterToggle;
        
        [Inject] public IPlayerPrefsService playerPrefsService;
        [Inject] public ISceneManager sceneManager;

        [Inject] public IFeaturesService featuresService;
        
        /// <summary>
        /// Holds the graphics prefs as read in Start and is used only there to set the toggles'
        /// initial state.
        /// </summary>
        private GraphicsInfo settings;
        
        
        private void Awake()
        {
            Context.Inject(this);
        }
        
        private void Start()
        {
            settings = playerPrefsService.Data.graphics;
            
            FeatureType graphicsFeature = FeatureType.HIGH_QUALITY_GRAPHICS;
            bool isGraphicsFeatureEnabled = featuresService.IsFeatureEnabled(graphicsFeature);
            cloudsToggleContainer.SetActive(isGraphicsFeatureEnabled);
            waterToggleContainer.SetActive(isGraphicsFeatureEnabled);
                  
            if (isGraphicsFeatureEnabled)
            {
                // Each initial value is set before its listener is added. This matters because
                // setting isOn raises onValueChanged, which would otherwise save and apply the
                // same value during setup.
                cloudsToggle.isOn = (settings.cloudsQuality == GraphicsQuality.High);
                cloudsToggle.onValueChanged.AddListener(OnCloudsQualityToggled);
                waterToggle.isOn = (settings.waterQuality == GraphicsQuality.High);
                waterToggle.onValueChanged.AddListener(OnWaterToggled);
            }
        }

        private void OnCloudsQualityToggled(bool newValue)
        {
            playerPrefsService.Save((PlayerPrefsData data) =>
            {
                data.graphics.cloudsQuality = newValue ? GraphicsQuality.High : GraphicsQuality.Low;
            });
            
            // Assumes the island scene is loaded, since its root is fetched and used without a
            // check.
            var islandIsoRoot = sceneManager.Get<IslandIsoRoot>();
            islandIsoRoot.cloudCameraController.SetEnabled(newValue);           
            
            // Recalculate all regions to take into account that clouds have changed.
            Context.Create<UpdateRegions>().Execute();
            
            // Shows clouds above sea
            Context.Get<UpdateCloudsRenderTexture>(null).Execute();
        }
        
        private void OnWaterToggled(bool newValue)
        {
            playerPrefsService.Save((PlayerPrefsData data) =>
            {
                data.graphics.waterQuality = newValue ? GraphicsQuality.High : GraphicsQuality.Low;
            });
            
            var islandIsoRoot = sceneManager.Get<IslandIsoRoot>();

            // UpdateQuality receives no value; at this point the new quality exists only in the
            // prefs just saved.
            islandIsoRoot.waterController.UpdateQuality();
        }
    }
}
