/*
 * Popup that asks the download service for the remote URL of the decoration tutorial video, then
 * prepares it and plays it muted and looping. Either the confirm button or a background click
 * closes the view and then dispatches closeSignal for whoever is waiting on it.
 */
using System.Collections;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Video;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.Island.WhatsNewVideoPopup
{
    public class DecorationTutorialVideoPopupRoot : ABaseSceneRoot
    {
        [SerializeField] Button backgroundBtn;

        [SerializeField] Button confirmButton;

        [SerializeField] VideoPlayer videoPlayer;

        const string SBS_VIDEO_PATH = "tutorials/";
        const string DECO_TUTORIAL_VIDEO = "island_decoration_tutorial.mp4";

        private string videoPath;
        private GameSceneLoaderResult loaderResult;

        [Inject]
        public PPDownloadService ppDownloadService;

        public readonly PPSignal closeSignal = new PPSignal();

        protected void Start()
        {
            confirmButton.onClick.AddListener(HandleCloseClicked);
            backgroundBtn.onClick.AddListener(HandleCloseClicked);

            StartCoroutine(PlayTutorialVideo(DECO_TUTORIAL_VIDEO));
        }

        void HandleCloseClicked()
        {
            // The view is closed before the signal fires, so listeners resume with the popup
            // already closing.
            CloseView();
            closeSignal.Dispatch();
        }

        IEnumerator PlayTutorialVideo(string videoFileName) {
            // Gives "tutorials/island_decoration_tutorial.mp4", which the download service turns
            // into a URL.
            var sbsVideoPath = SBS_VIDEO_PATH + videoFileName;
            var getRemoteVideoUrlRoutine = ppDownloadService.GetRemoteUrl(sbsVideoPath);
            yield return getRemoteVideoUrlRoutine;
            var videoUrl = getRemoteVideoUrlRoutine.ReturnValue;

            videoPlayer.isLooping = true;
            videoPlayer.audioOutputMode = VideoAudioOutputMode.None;
            videoPlayer.url = videoUrl;
            // Attached before Prepare, so the handler is in place when preparation finishes; it
            // removes itself on the first call.
            videoPlayer.prepareCompleted += OnMediaReady;
            videoPlayer.Prepare();
        }

        private void OnMediaReady(VideoPlayer player)
        {
            player.prepareCompleted -= OnMediaReady;
            player.Play();
        }
    }
}
