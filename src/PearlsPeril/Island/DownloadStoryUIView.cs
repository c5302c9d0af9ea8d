/*
 * Displays the download screen: a user-id label and a throttled progress bar, both hidden until
 * first needed.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using PearlsPeril.Theme;

namespace PearlsPeril.Island {
    public class DownloadStoryUIView : MonoBehaviour {

        public GameObject title;
        public GameObject progressBarGroup;
        public Image progressBarImage;
        public TextMeshProUGUI userIdLabel;

        public ThemeImage themeImage;

        private const float PROGRESS_UPDATE_PERIOD = 0.1f;
        /// <summary>
        /// Starts at -1 so the first progress call always passes the throttle.
        /// </summary>
        private float timeOfLastProgressUpdate = -1f;

        void Awake() {
            progressBarImage.fillAmount = 0;
            progressBarGroup.SetActive(false);

            userIdLabel.gameObject.SetActive(false);
        }

        public void Init(string userId) {
            userIdLabel.text = "User: " + userId;
            userIdLabel.gameObject.SetActive(true);
        }

        public void HandleLoadProgressUpdate(float progress) {
            // Updates within 0.1 s of the last accepted one are discarded, not queued, so the bar
            // can lag the latest value.
            if ((Time.time - timeOfLastProgressUpdate) > PROGRESS_UPDATE_PERIOD) {
                timeOfLastProgressUpdate = Time.time;
                progressBarImage.fillAmount = progress;
                progressBarGroup.SetActive(true);
            }
        }

        public void ApplyTheme() {
            themeImage.ChangeImage();
        }
    }
}
