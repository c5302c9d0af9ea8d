/*
 * Lets the player enter a gift code of at most 25 characters and redeem it through the mobile
 * gifting service. When the feature is off, the input field and the button are hidden. While a
 * redeem request runs, the panel is dimmed and blocked and a preloader shows. An invalid response
 * shows a localized message chosen by its invalidation reason. A valid response hides the settings
 * root, waits for the success popup, then unloads the settings scene.
 */
using System.Collections;
using PearlsPeril.Backend;
using PearlsPeril.Localization;
using PearlsPeril.MobileGifting;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;

namespace PearlsPeril.Island
{
    public class SettingsMobileGiftView : ContextBehaviour
    {
        [SerializeField] private TMP_InputField giftCodeInputField;
        [SerializeField] private Button redeemGiftCodeButton;
        [SerializeField] private GameObject errorHighlight;
        [SerializeField] private TextMeshProUGUI errorMessage;
        [SerializeField] private CanvasGroup settingsPanelContent;
        [SerializeField] private GameObject preloader;

        [Inject] public IMobileGiftingService mobileGiftingService;
        [Inject] public ILocalizationService localizationService;
        [Inject] public IWooroutineRunner wooroutineRunner;
        [Inject] public ISceneManager sceneManager;

        /// <summary>
        /// Longer input is cut to this length in HandleInputChanged.
        /// </summary>
        private const int MAX_INPUT_LENGTH = 25;

        private Event selectEvent;

        /// <summary>
        /// Maps each invalidation reason to a localization key for the error text. None and
        /// EmptyGiftCode share the generic invalid-code key.
        /// </summary>
        private readonly System.Collections.Generic.Dictionary<GiftRedeemResponse.InvalidationReason, string>
            locaKeysForInvalidationReason =
                new System.Collections.Generic.Dictionary<GiftRedeemResponse.InvalidationReason, string>()
                {
                    {GiftRedeemResponse.InvalidationReason.None, "popup.mobilegifting.code.popup.invalid"},
                    {
                        GiftRedeemResponse.InvalidationReason.Expired, "popup.mobilegifting.code.expired"
                    },
                    {
                        GiftRedeemResponse.InvalidationReason.InvalidCode, "popup.mobilegifting.code.invalid"
                    },
                    {
                        GiftRedeemResponse.InvalidationReason.AlreadyRedeemed, "popup.mobilegifting.code.redeemed"
                    },
                    {
                        GiftRedeemResponse.InvalidationReason.EmptyGiftCode, "popup.mobilegifting.code.popup.invalid"
                    }
                };

        private void Awake()
        {
            Context.Inject(this);

            // This listener is added even when the feature is disabled, though the field is then
            // hidden.
            giftCodeInputField.onValueChanged.AddListener(HandleInputChanged);

            if (mobileGiftingService.IsFeatureEnabled)
            {
                giftCodeInputField.gameObject.SetActive(true);
                redeemGiftCodeButton.gameObject.SetActive(true);
                redeemGiftCodeButton.onClick.AddListener(RedeemGiftCode);
                // Sets the button's initial enabled state from any text already in the field.
                HandleInputChanged(giftCodeInputField.text);
            }
            else
            {
                giftCodeInputField.gameObject.SetActive(false);
                redeemGiftCodeButton.gameObject.SetActive(false);
            }

            // Starts with the panel unblocked and the preloader hidden, whether or not the feature
            // is on.
            ShowPreloaderAndBlockInteraction(false);
        }

        /// <summary>
        /// Truncating by setting the text raises onValueChanged again with the shortened string.
        /// For example, pasting 30 characters sets the text to the first 25, and the repeat call
        /// takes the else branch. There it hides the error and enables the button if the text is
        /// not all whitespace. The button stays disabled for empty or all-space input.
        /// </summary>
        private void HandleInputChanged(string input)
        {
            if (input.Length > MAX_INPUT_LENGTH) giftCodeInputField.text = input.Substring(0, MAX_INPUT_LENGTH);
            else
            {
                errorHighlight.gameObject.SetActive(false);
                errorMessage.gameObject.SetActive(false);
                redeemGiftCodeButton.interactable = !string.IsNullOrEmpty(input.Trim());
            }
        }

        private void RedeemGiftCode()
        {
            var code = giftCodeInputField.text;
            // The code is handed over through the service's ActiveGiftLink property, since
            // RedeemGiftLink takes no argument.
            mobileGiftingService.ActiveGiftLink = code;
            // The coroutine runs on the injected runner rather than on this behaviour, so it keeps
            // running when the settings root is deactivated on success.
            wooroutineRunner.StartCoroutine(DoRedeem());
        }

        private IEnumerator DoRedeem()
        {
            errorMessage.gameObject.SetActive(false);
            ShowPreloaderAndBlockInteraction(true);
            var woo = wooroutineRunner.StartWooroutine<GiftRedeemResponse>(mobileGiftingService.RedeemGiftLink());
            // Waits for the service's redeem routine and then reads its result from ReturnValue.
            yield return woo;
            ShowPreloaderAndBlockInteraction(false);

            if (!woo.ReturnValue.IsReceiptValid)
            {
                errorHighlight.SetActive(true);
                errorMessage.text = localizationService.GetText(
                    locaKeysForInvalidationReason[woo.ReturnValue.invalidationReason]);
                errorMessage.gameObject.SetActive(true);
            }
            else
            {
                // Hides the settings UI while the success popup shows, and unloads the scene only
                // once the popup routine has finished.
                sceneManager.Get<SettingsUIRoot>().gameObject.SetActive(false);
                yield return mobileGiftingService.ShowSuccessPopup(woo.ReturnValue.changes);
                sceneManager.Unload<SettingsUIRoot>();
            }
        }

        private void ShowPreloaderAndBlockInteraction(bool block)
        {
            if (block)
            {
                settingsPanelContent.interactable = false;
                settingsPanelContent.alpha = 0.5f;
                preloader.SetActive(true);
            }
            else
            {
                settingsPanelContent.interactable = true;
                settingsPanelContent.alpha = 1;
                preloader.SetActive(false);
            }
        }
    }
}
