/*
 * Popup asking whether to quit the game. The yes button ends the application, while the back
 * button only closes the popup.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Shared
{
    public class QuitGameUIRoot : ABaseSceneRoot
    {
        public QuitGameUIRoot() { }

        [SerializeField] private Button yesBtn;

        void Start()
        {
            yesBtn.onClick.AddListener(QuitGame);
        }

        protected override void OnEnable()
        {
            onBackButtonSignal.AddListener(ClosePopup);
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            onBackButtonSignal.RemoveListener(ClosePopup);
            base.OnDisable();
        }

        private void ClosePopup()
        {
            CloseView();
        }

        private void QuitGame()
        {
            // In the Unity editor this call is ignored; it only takes effect in a built player.
            Application.Quit();
        }
    }
}
