/*
 * Popup scene that closes through CloseView when its OK button is clicked or the back signal
 * fires. Listeners are added in OnEnable and removed in OnDisable, so enable and disable stay
 * paired; IslandExpansionTutorial waits for its onDestroyedSignal.
 */
using UnityEngine;
using UnityEngine.UI;
using PearlsPeril;

namespace PearlsPeril.Tutorial
{
    public class IslandExpansionPopupUIRoot : ABaseSceneRoot
    {

        [SerializeField]
        private Button okButton;

        protected override void OnEnable()
        {
            okButton.onClick.AddListener(HandleButtonClick);
            onBackButtonSignal.AddListener(ClosePopup);
            base.OnEnable();
        }

        void HandleButtonClick()
        {
            ClosePopup();
        }

        protected override void OnDisable()
        {
            okButton.onClick.RemoveListener(HandleButtonClick);
            onBackButtonSignal.RemoveListener(ClosePopup);
            base.OnDisable();
        }

        void ClosePopup()
        {
            CloseView();
        }
    }
}
