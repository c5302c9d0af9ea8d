/*
 * Popup selling the energy manager's purpose pack offer, an energy amount bought with cash at a
 * discount. Awake fills the labels from the offer and Start wires the purchase and close buttons;
 * Show only stores the tracking source and tracks the display. A purchase pays cash through the
 * resource manager, grants the energy, informs the backend, opens the success screen and closes
 * this popup. The close button hides the popup and opens a nag popup, whose second button brings
 * it back. When the object is destroyed, the energy manager learns whether a purchase happened.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Backend;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using PearlsPeril.Tracking;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;
using Alsanor.Services.ErrorAnalytics;

namespace PearlsPeril.Shop
{
    public class PurposePackUIRoot : ABaseSceneRoot
    {
        /// <summary>
        /// Logged when the offer config has both id and cost equal to zero.
        /// </summary>
        public class InvalidPurposePackConfigException : Exception
        {
            public InvalidPurposePackConfigException() : base() { }
        }

        [Alsanor.MinMVC.Inject] public ILocalizationService localizationService;
        [Alsanor.MinMVC.Inject] public EnergyManager energyManager;
        [Alsanor.MinMVC.Inject] public IResourceManager resourceManager;
        [Alsanor.MinMVC.Inject] public IGeneralBackendService backendService;
        [Alsanor.MinMVC.Inject] public TrackingService trackingService;
        [Alsanor.MinMVC.Inject] public IPurchaseDialogues purchaseDialogues;

        [SerializeField] private TMPro.TMP_Text amountLabel;
        [SerializeField] private TMPro.TMP_Text originalPriceLabel;
        [SerializeField] private TMPro.TMP_Text actualPriceLabel;
        [SerializeField] private TMPro.TMP_Text discountLabel;
        [SerializeField] private Button purchaseButton;
        [SerializeField] private Button closeButton;
        [SerializeField] private Image energyIcon;
        private TrackingSource paymentDetailsTrackingSource;

        /// <summary>
        /// Set only after a successful payment and reported to the energy manager in OnDestroy.
        /// </summary>
        private bool Purchased { get; set; }


        protected override void Awake()
        {
            base.Awake();
            // Labels are filled here, before Show runs, so they depend only on the energy
            // manager's current offer.
            InitLabels();
        }

        void Start()
        {
            purchaseButton.onClick.AddListener(PurchasePurposePack);
            closeButton.onClick.AddListener(Cancel);
        }

        void InitLabels()
        {
            RegularEnergyConfigEntry purposePackEntry = energyManager.EnergyPurposePackOffer;
            amountLabel.text = localizationService.FormatNumber(purposePackEntry.reward.amount);

            string originalPriceString = localizationService.FormatNumber(GetOriginalPrice(purposePackEntry));

            originalPriceLabel.text = localizationService.GetText("popup.special_offer.total") + " " + originalPriceString;
            discountLabel.text = string.Format("- {0}%", purposePackEntry.discount);
            // The button shows the cash cost passed as the "amount" parameter.
            actualPriceLabel.text = localizationService.GetText("button.buy_for", new LocaParam("amount", purposePackEntry.cost.amount));
        }

        public void Show(TrackingSource paymentDetailsTrackingSource)
        {
            this.paymentDetailsTrackingSource = paymentDetailsTrackingSource;
            TrackShow();
        }

        private void TrackShow()
        {
            var eventParameters = new Dictionary<string, object>();
            eventParameters[TrackingParameters.ITEM_ID] = energyManager.EnergyPurposePackOffer.id;
            trackingService.Track("ui_usage__show_ppp_start", eventParameters);
        }

        private int GetOriginalPrice(RegularEnergyConfigEntry config)
        {
            // A regular shop energy pack with the same energy amount supplies the undiscounted
            // price.
            var correspondingConfig = energyManager.ShopEnergyPacks.FirstOrDefault((p) => p.reward.amount == config.reward.amount);
            if (correspondingConfig != null)
            {
                return correspondingConfig.cost.amount;
            }
            else
            {
                // Without a matching pack the cost is scaled up by the discount: cost 80 and
                // discount 25 give round(80 × 1.25) = 100.
                return (int)Mathf.Round((config.cost.amount * (1f + config.discount / 100f)));
            }
        }

        void PurchasePurposePack()
        {
            // Disabled at once so repeated clicks cannot start a second payment; it is re-enabled
            // only when payment fails.
            purchaseButton.interactable = false;
            RegularEnergyConfigEntry purposePackConfig = energyManager.EnergyPurposePackOffer;
            var price = new Price(Resource.Cash(purposePackConfig.cost.amount));
            if (CheckIfConfigIsValid(purposePackConfig))
            {
                // On a false result the popup stays open with the button usable again and nothing
                // is granted.
                bool paymentSuccessful = resourceManager.Pay(price, gameObject, paymentDetailsTrackingSource);
                if (paymentSuccessful)
                {
                    trackingService.TrackPurchasePack(TrackingParameters.ENERGY_PACK, purposePackConfig.reward.amount.ToString(),
                                                     purposePackConfig.cost.amount.ToString(), purposePackConfig.discount.ToString());
                    // Energy is added only after payment succeeded, and the backend is informed
                    // after the local grant.
                    resourceManager.AddResources(Resource.Energy(purposePackConfig.reward.amount));
                    backendService.PurchasePurposePack(purposePackConfig.id);

                    Purchased = true;
                    // ClosePopup runs right after the load starts, without waiting for the success
                    // screen; the screen later gets this popup's energy sprite and amount text.
                    sceneManager.LoadSceneAndAwaitInitialization<PurchaseSuccessUIRoot>(true, true)
                        .OnComplete += rootWoo =>
                        {
                            rootWoo.ReturnValue.Show(energyIcon.sprite, amountLabel.text);
                        };
                    ClosePopup();
                }
                else
                {
                    purchaseButton.interactable = true;
                }
            }
            else
            {
                // With an invalid config no payment is attempted: the error is logged, the popup
                // closes and a failure dialogue is shown.
                Log.Error(new InvalidPurposePackConfigException());
                ClosePopup();
                wooroutineRunner.StartCoroutine(purchaseDialogues.ShowPurchaseFailureDialogue());
            }
        }

        bool CheckIfConfigIsValid(RegularEnergyConfigEntry config)
        {
            // Invalid only when both values are zero; id 0 with cost 50 still counts as valid.
            return config.id != 0 || config.cost.amount != 0;
        }

        void Cancel()
        {
            // Only hidden rather than closed, so HandleNagPopupButtonClicked can reactivate it.
            gameObject.SetActive(false);
            sceneManager.LoadScene<GenericNotificationPopupRoot>(true, (NotificationPopupView) =>
            {
                var notificationPopupParameters = new GenericNotificationPopupParameters(
                    localizationService.GetText("popup.ios.ppp.energy.nagpopup.header"),
                    localizationService.GetText("popup.ios.ppp.energy.nagpopup.body"),
                    localizationService.GetText("popup.ios.ppp.energy.nagpopup.button1"),
                    localizationService.GetText("popup.ios.ppp.energy.nagpopup.button2"),
                    GenericNotificationPopupParameters.WindowMode.Popup);

                NotificationPopupView.Show(notificationPopupParameters);
                NotificationPopupView.buttonClickedSignal.AddListener(HandleNagPopupButtonClicked);
            }, true);
        }

        private void HandleNagPopupButtonClicked(int buttonClicked)
        {
            // Button index 0 closes the popup for good; any other index shows it again. Purchased
            // stays false either way.
            if (buttonClicked == 0)
            {
                ClosePopup();
            }
            else
            {
                gameObject.SetActive(true);
            }
        }

        protected override void OnDestroy()
        {
            // Runs on every destruction, so a close without buying also reports false.
            energyManager.HandleEnergyPurposePackOfferReaction(Purchased);
            base.OnDestroy();
        }

        void ClosePopup() { CloseView(); }
    }
}
