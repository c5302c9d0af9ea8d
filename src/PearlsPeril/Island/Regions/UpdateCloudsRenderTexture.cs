/*
 * Re-renders the cloud camera, but only when the high-quality graphics feature is enabled and the
 * player's cloud quality setting is High; otherwise it does nothing.
 */
using Alsanor.MinMVC;
using Alsanor.UnityFramework;
using PearlsPeril.GameState;
using PearlsPeril.Shared;

namespace PearlsPeril.Island.Regions
{
    public class UpdateCloudsRenderTexture
    {
        [Inject]
        public IFeaturesService featuresService;

        [Inject]
        public IPlayerPrefsService playerPrefsService;

        [Inject]
        public ISceneManager sceneManager;

        public void Execute()
        {
            if (featuresService.IsFeatureEnabled(FeatureType.HIGH_QUALITY_GRAPHICS) &&
                playerPrefsService.Data.graphics.cloudsQuality == GraphicsQuality.High)
            {
                // The island root is fetched on each call, and only inside the quality check.
                IslandIsoRoot islandIsoRoot = sceneManager.Get<IslandIsoRoot>();
                islandIsoRoot.cloudCameraController.Render();
            }
        }
    }
}
