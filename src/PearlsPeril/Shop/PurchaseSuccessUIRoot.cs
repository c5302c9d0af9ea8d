/*
 * Shows a confirmation screen with the bought good's sprite and amount text, optionally playing a
 * named sound effect. The continue button and the back signal both call CloseView; they are bound
 * in OnEnable and unbound in OnDisable, so each activation has exactly one binding of each.
 */
using Shared.Audio;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Shop
{
    public class PurchaseSuccessUIRoot : ABaseSceneRoot
    {
        [SerializeField] private Image purchasedGoodImage;
        [SerializeField] private TMP_Text purchaseGoodAmountLabel;
        [SerializeField] private Button continueButton;

        public void Show(Sprite purchasedGoodSprite, string amountText, string audioToPlay = null)
        {
            gameObject.SetActive(true);
            purchasedGoodImage.SetSprite(purchasedGoodSprite);
            purchaseGoodAmountLabel.text = amountText;
            // A null or empty sound name plays nothing; the audio controller is fetched from the
            // global context on each call.
            if (!string.IsNullOrEmpty(audioToPlay))
            {
                ContextBehaviour.Context.Get<AudioController>().PlaySFX(audioToPlay);
            }
        }

        protected override void OnEnable()
        {
            continueButton.onClick.AddListener(CloseView);
            onBackButtonSignal.AddListener(CloseView);
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            continueButton.onClick.RemoveListener(CloseView);
            onBackButtonSignal.RemoveListener(CloseView);
            base.OnDisable();
        }
    }
}
