/*
 * Loading-screen view that fills a progress bar and, outside the production configuration, shows
 * the user id. Awake injects the environment, empties the bar and hides the label. Init may then
 * reveal the label, and HandleLoadProgressUpdate writes the progress straight into the image's
 * fill amount, which Unity keeps within 0 to 1.
 */
using PearlsPeril.Environment;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using MinMVCInject = Alsanor.MinMVC.InjectAttribute;

namespace PearlsPeril.Island
{
    public class LoaderSceneUIView : ContextBehaviour
    {
        public GameObject progressBarGroup;
        public Image progressBarImage;
        public TextMeshProUGUI userIdLabel;
        public TextMeshProUGUI messageLabel;


        [MinMVCInject]
        public IEnvironment environment;

        private void Awake()
        {
            Context.Inject(this);
            progressBarImage.fillAmount = 0f;
            userIdLabel.gameObject.SetActive(false);
        }

        /// <summary>
        /// Depends on environment having been injected in Awake.
        /// </summary>
        public void Init(string userId)
        {
            if (!environment.Config.IsProduction)
            {
                userIdLabel.text = "User: " + userId;
                userIdLabel.gameObject.SetActive(true);
            }
        }


        public void HandleLoadProgressUpdate(float progress)
        {
            progressBarImage.fillAmount = progress;
        }
    }
}
