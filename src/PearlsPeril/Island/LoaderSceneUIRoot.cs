/*
 * Runs the loading screen. Start loops fading wait messages and shows a half-full bar, Init
 * subscribes to the progress of the iso loader and the additional UI loader, and each update
 * merges both into the bar's upper half. CloseScreen stops the messages, fills the bar,
 * unsubscribes and closes the view.
 */
namespace PearlsPeril.Island
{
    using DG.Tweening;
    using GameState;
    using Shared;
    using TMPro;
    using UnityEngine;
    using Alsanor.Downloads;
    using Alsanor.MinMVC;
    using Alsanor.UnityFramework;
    using ExtensionMethods;

    public class LoaderSceneUIRoot : ABaseSceneRoot
    {
        [SerializeField] private LoaderSceneUIView view;

        IIsoLoaderService isoLoader;
        IslandAdditionalUILoader islandUiLoader;
        [Inject] public IPlayerPrefsService playerPrefs;
        [Inject] public LoadingWaitMessages loadingMessages;
        private const float MESSAGE_DISPLAY_INTERVAL = 4f;
        /// <summary>
        /// Bar value shown before any real progress arrives; download progress is mapped onto the
        /// range above it.
        /// </summary>
        private const float FAKE_INITIAL_PROGRESS = 0.5f;

        private Sequence messageFadeSequence;
        private LoadProgress? isoProgress;
        private LoadProgress? uiProgress;

        private void Start()
        {
            // Loops forever: each pass hides the label, swaps in the next message, fades it in
            // over 0.4 s, holds it for MESSAGE_DISPLAY_INTERVAL and fades it out.
            messageFadeSequence = DOTween.Sequence();
            messageFadeSequence
                .AppendCallback(() =>
                    {
                        view.messageLabel.SetAlpha(0f);
                        view.messageLabel.SetText(loadingMessages.NextMessage());
                    }
                )
                .Append(view.messageLabel.DOFade(1f, 0.4f))
                .AppendInterval(MESSAGE_DISPLAY_INTERVAL)
                .Append(view.messageLabel.DOFade(0f, 0.4f))
                .SetLoops(-1);

            messageFadeSequence.Play();
            view.HandleLoadProgressUpdate(FAKE_INITIAL_PROGRESS);
        }

        public void Init(IIsoLoaderService isoLoader, IslandAdditionalUILoader islandUiLoader)
        {
            this.isoLoader = isoLoader;
            this.islandUiLoader = islandUiLoader;

            this.isoLoader.OnLoadProgressUpdated.AddListener(HandleIsoProgress);
            this.islandUiLoader.OnLoadProgressUpdate += HandleUiProgress;
            view.Init(playerPrefs.Auth.userId);
        }

        public void CloseScreen()
        {
            // Kill(false) stops the looping sequence without jumping it to its end state.
            messageFadeSequence.Kill(false);
            view.HandleLoadProgressUpdate(1);

            if (isoLoader != null)
            {
                this.isoLoader.OnLoadProgressUpdated.RemoveListener(HandleIsoProgress);
            }

            if (islandUiLoader != null)
            {
                this.islandUiLoader.OnLoadProgressUpdate -= HandleUiProgress;
            }
            CloseView();
        }

        private void HandleIsoProgress(LoadProgress progress)
        {
            isoProgress = progress;
            HandleDownloadProgressUpdate();
        }

        private void HandleUiProgress(LoadProgress progress)
        {
            uiProgress = progress;
            HandleDownloadProgressUpdate();
        }

        /// <summary>
        /// Sums bytes from both loaders, ignoring UI progress that loads only from cache, then maps
        /// the fraction into 0.5 to 1. For example, 30 of 100 iso bytes gives 0.3 and a bar value
        /// of 0.65, while no bytes to load gives 0.5.
        /// </summary>
        private void HandleDownloadProgressUpdate()
        {
            var loadedBytes = 0;
            var loadBytes = 0;
            if (isoProgress.HasValue)
            {
                loadedBytes += isoProgress.Value.bytesLoaded;
                loadBytes += isoProgress.Value.bytesToLoad;
            }

            if (uiProgress.HasValue && uiProgress.Value.loadsSolelyFromCache == false)
            {
                loadedBytes += uiProgress.Value.bytesLoaded;
                loadBytes += uiProgress.Value.bytesToLoad;
            }

            var progress = loadBytes == 0 ? 0f : (float) loadedBytes / loadBytes;
            view.HandleLoadProgressUpdate((progress / 2) + 0.5f);
        }

        #region Android back button

        protected override void OnEnable()
        {
            onBackButtonSignal.AddListener(HandleBackButton);
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            onBackButtonSignal.RemoveListener(HandleBackButton);
            base.OnDisable();
        }

        private void HandleBackButton()
        {
        }

        #endregion
    }
}
