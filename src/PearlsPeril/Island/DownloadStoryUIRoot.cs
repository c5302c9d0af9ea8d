/*
 * Root of the screen shown while island content downloads. Start unloads the scene at build index
 * 0 if it is still open. Init subscribes to the progress of two loaders, and each handler caches
 * its latest report before recomputing one combined fill for the view. CloseScreen removes both
 * subscriptions and unloads this screen. The back button is swallowed while the screen is enabled.
 */
using PearlsPeril.Shared;
using PearlsPeril.GameState;
using UnityEngine.SceneManagement;
using SceneManager = UnityEngine.SceneManagement.SceneManager;
using Alsanor.UnityFramework;
using UnityEngine;
using MinMVC;
using Alsanor.Downloads;

namespace PearlsPeril.Island {
    public class DownloadStoryUIRoot : ASceneRoot {
        [Inject]
        public IPlayerPrefsService playerPrefs;

        [SerializeField]
        private DownloadStoryUIView downloadView;

        #region Mono Methods
        void Start() {
            //we unload the splashscreen
            Scene startScene = SceneManager.GetSceneByBuildIndex(0);
            if (startScene.isLoaded) {
                SceneManager.UnloadSceneAsync(startScene);
            }
        }
        #endregion

        private IsoLoaderService isoLoader;
        private IslandAdditionalUILoader islandUiLoader;

        /// <summary>
        /// Null until that loader first reports, so a silent loader adds nothing to the totals.
        /// </summary>
        private LoadProgress? isoProgress = null;
        private LoadProgress? uiProgress = null;

        /// <summary>
        /// Must be called before progress arrives; CloseScreen checks for null in case it never
        /// was.
        /// </summary>
        public void Init(IsoLoaderService isoLoader, IslandAdditionalUILoader islandUiLoader) {
            this.isoLoader = isoLoader;
            this.islandUiLoader = islandUiLoader;
            this.isoLoader.OnLoadProgressUpdated.AddListener(HandleIsoProgress);
            this.islandUiLoader.OnLoadProgressUpdate += HandleUIProgress;
        }

        protected override void Go() {
            downloadView.Init(playerPrefs.Auth.userId);
        }

        public void CloseScreen() {
            if (isoLoader != null) {
                isoLoader.OnLoadProgressUpdated.RemoveListener(HandleIsoProgress);
            }
            if (islandUiLoader != null) {
                islandUiLoader.OnLoadProgressUpdate -= HandleUIProgress;
            }

            // Listeners are removed before the unload so neither loader calls back into the closed
            // screen.
            WooGame.SceneManager.Unload<DownloadStoryUIRoot>();
        }

        public void ApplyTheme() {
            downloadView.ApplyTheme();
        }

        private void HandleIsoProgress(LoadProgress progress) {
            isoProgress = progress;
            HandleDownloadProgressUpdate();
        }

        private void HandleUIProgress(LoadProgress progress) {
            uiProgress = progress;
            HandleDownloadProgressUpdate();
        }

        private void HandleDownloadProgressUpdate() {
            #region Calculate joint percentage
            int bytesLoaded = 0;
            int bytesToLoad = 0;
            bool solelyFromCache = true;
            if (isoProgress.HasValue) {
                bytesLoaded += isoProgress.Value.bytesLoaded;
                bytesToLoad += isoProgress.Value.bytesToLoad;
                // Island progress always counts toward the bar.
                solelyFromCache = solelyFromCache && isoProgress.Value.loadsSolelyFromCache;
            }
            if (uiProgress.HasValue) {
                // UI progress is counted only when it actually downloads, so cached UI content
                // does not add bytes to the bar.
                if (!uiProgress.Value.loadsSolelyFromCache) {
                    bytesLoaded += uiProgress.Value.bytesLoaded;
                    bytesToLoad += uiProgress.Value.bytesToLoad;
                    solelyFromCache = solelyFromCache && uiProgress.Value.loadsSolelyFromCache;
                }
            }
            #endregion
            // The bar updates only when something is downloaded. E.g. island 30 of 100 bytes plus
            // uncached UI 10 of 50 gives 40/150, about 0.27.
            if (!solelyFromCache) {
                float barPercentage = (float)bytesLoaded / (float)bytesToLoad;
                downloadView.HandleLoadProgressUpdate(barPercentage);
            }
        }

        protected override void OnEnable() {
            onBackButtonSignal.AddListener(HandleBackButton);
            base.OnEnable();
        }

        protected override void OnDisable() {
            onBackButtonSignal.RemoveListener(HandleBackButton);
            base.OnDisable();
        }

        private void HandleBackButton() {
            // Do nothing in this screen
        }
    }
}
