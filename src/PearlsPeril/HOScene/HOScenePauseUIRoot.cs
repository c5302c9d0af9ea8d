using PearlsPeril.Localization;
using PearlsPeril.Shared;
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.HOScene
{
    /// <summary>
    /// This shows buttons to either resume the game or quit from the current level.
    /// </summary>
    public class HOScenePauseUIRoot : ABaseSceneRoot
    {
        /// <summary>
        /// The resume (button eh) button.
        /// </summary>
        [SerializeField] private Button resumeButton;

        /// <summary>
        /// The quit (button eh) button.
        /// </summary>
        [SerializeField] private Button quitButton;

        /// <summary>
        /// The title label.
        /// </summary>
        [SerializeField] private TextMeshProUGUI titleLabel;

        /// <summary>
        /// The panel containing the buttons.
        /// </summary>
        public Image backgroundPanel;

        /// <summary>
        /// The localization service.
        /// </summary>
        [Inject] public ILocalizationService localizationService;

        /// <summary>
        /// The session service.
        /// </summary>
        [Inject] public SessionService sessionService;

        /// <summary>
        /// Invoked when the <see cref="resumeButton"/> has been pressed.
        /// </summary>
        public event Action OnResumeButtonPressed = delegate {};
        /// <summary>
        /// Invoked when the <see cref="quitButton"/> has been pressed.
        /// </summary>
        public event Action OnQuitButtonPressed = delegate {};

        #region Unity fuckups

        private void Start()
        {
            Hide(); // hide preview image from editor
            titleLabel.text = this.localizationService.GetText("ios.pause");

            // Labels are set once, since Start runs only on first activation.
            ATextMeshProLocalizer.GetLabel(this.resumeButton).text = this.localizationService.GetText("ios.resume");
            ATextMeshProLocalizer.GetLabel(this.quitButton).text = this.localizationService.GetText("ios.quit");
            this.resumeButton.onClick.AddListener(ResumeButtonPressed);
            this.quitButton.onClick.AddListener(QuitButtonPressed);
        }

        protected override void OnEnable()
        {
            // Undoes the lock set by QuitButtonPressed each time the overlay reopens.
            this.quitButton.interactable = true;
            this.resumeButton.interactable = true;
            // Added here and removed in OnDisable, so the back button closes the overlay only
            // while it is shown, and listeners never stack across reopenings.
            this.onBackButtonSignal.AddListener(Hide);
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            this.onBackButtonSignal.RemoveListener(Hide);
            base.OnDisable();
        }

        #endregion

        /// <summary>
        /// Invokes the <see cref="OnResumeButtonPressed"/> event.
        /// </summary>
        private void ResumeButtonPressed()
        {
            OnResumeButtonPressed();
        }

        /// <summary>
        /// Invokes the <see cref="OnQuitButtonPressed"/> event.
        /// </summary>
        private void QuitButtonPressed()
        {
            // Dropping the listener lets quit fire only once for this object's lifetime. Start
            // adds it once and does not run again, and OnEnable only restores interactable.
            this.quitButton.onClick.RemoveListener(QuitButtonPressed);
            this.quitButton.interactable = false;
            this.resumeButton.interactable = false;
            // Both buttons are locked before handlers run, so a second press during the leave
            // cannot raise either event again.
            OnQuitButtonPressed();
        }

        /// <summary>
        /// Shows this UI layout.
        /// </summary>
        public void Show()
        {
            // Runs before activation so the overlay never appears with quit visible in the intro
            // tutorial's second hidden-object scene.
            this.quitButton.gameObject.SetActive(!this.sessionService.IntroTutorialSecondHOSceneActive);
            this.gameObject.SetActive(true);
        }

        /// <summary>
        /// Hides this UI layout.
        /// </summary>
        public void Hide()
        {
            this.gameObject.SetActive(false);
        }
    }
}
