/*
 * Shows and edits locally saved player flags through toggles and buttons. Each toggle is first set
 * from the stored value, and only then gets a listener that writes changes back through the prefs
 * service. The sales toggle changes only the session service, not saved data. Two buttons reset
 * the next energy pack offer date and the interstitial counters.
 */
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using System;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    public class DebugLocalDataView : ContextBehaviour
    {
        [SerializeField]
        private Toggle disableSales;

        [SerializeField]
        private Toggle welcomeOfferSeen;

        [SerializeField]
        private Toggle seasonalItemsPopupSeen;

        [SerializeField]
        private Toggle resetPopupSeen;

        [SerializeField]
        private Toggle fbLoginPopupSeen;

        [SerializeField]
        private Button resetNextEnergyPurposePackButton;

        [SerializeField]
        private Button resetInterstitialsLocalData ;

        [Inject]
        public SessionService sessionService;

        [Inject]
        public Shop.IIAPModel iapModel;

        [Inject]
        public IPPTime ppTime;

        [Inject]
        public IPlayerPrefsService prefsService;

        /// <summary>
        /// Shortcut that reads the prefs data again on each access, so it reflects any save made
        /// since.
        /// </summary>
        private PlayerData PlayerData => prefsService.Data.playerData;

        private SeasonalItemsInfo SeasonalItemsInfo => prefsService.Data.seasonalItemsInfo;

        private void Start()
        {
            Context.Inject(this);

            // This toggle is not set from sessionService, so it starts in the prefab's state.
            disableSales.onValueChanged.AddListener(HandleDisableSalesChanged);

            // isOn is set before the listener is attached, so this start-up value does not trigger
            // a save; the other toggles follow the same order. "Seen" here means an entry exists
            // under the welcome offer id.
            welcomeOfferSeen.isOn = PlayerData.timeLimitedOffers.ContainsKey(iapModel.WelcomeOfferId);
            welcomeOfferSeen.onValueChanged.AddListener(HandleWelcomeOfferSeenChanged);

            seasonalItemsPopupSeen.isOn = SeasonalItemsInfo.IsPending;
            seasonalItemsPopupSeen.onValueChanged.AddListener(HandleSeasonalItemsPopupSeenChanged);

            resetPopupSeen.isOn = PlayerData.resetPopupSeen;
            resetPopupSeen.onValueChanged.AddListener(HandleResetPopupSeenChanged);

            fbLoginPopupSeen.isOn = PlayerData.hasSeenFacebookLoginPopup;
            fbLoginPopupSeen.onValueChanged.AddListener(HandleFbLoginPopupSeenChanged);

            SetTextForResetNextEnergyPurposePackButton();
            resetNextEnergyPurposePackButton.onClick.AddListener(HandleResetNextEnergyPurposePackSaveStateClicked);

            resetInterstitialsLocalData.onClick.AddListener(HandleResetInterstitialLocalDataClicked);
        }

        private void HandleDisableSalesChanged(bool state)
        {
            sessionService.salesDisabled = state;
        }

        /// <summary>
        /// On records the current time under the welcome offer id. Off removes the entry, which
        /// makes the offer count as unseen.
        /// </summary>
        private void HandleWelcomeOfferSeenChanged(bool state)
        {
            prefsService.Save(data =>
            {
                var offers = data.playerData.timeLimitedOffers;
                if (state)
                {
                    offers[iapModel.WelcomeOfferId] = ppTime.UtcNow;
                }
                else
                {
                    offers.Remove(iapModel.WelcomeOfferId);
                }
            }, false);
        }

        /// <summary>
        /// The state is ignored: both ticking and unticking set lastShownDate to DateTime.MinValue.
        /// </summary>
        private void HandleSeasonalItemsPopupSeenChanged(bool state)
        {
            prefsService.Save(data =>
            {
                data.seasonalItemsInfo.lastShownDate = DateTime.MinValue;
            }, false);
        }

        private void HandleResetPopupSeenChanged(bool state)
        {
            prefsService.Save(data =>
            {
                data.playerData.resetPopupSeen = state;
            }, false);
        }

        private void HandleFbLoginPopupSeenChanged(bool state)
        {
            prefsService.Save(data =>
            {
                data.playerData.hasSeenFacebookLoginPopup = state;
            }, false);
        }

        private void HandleResetNextEnergyPurposePackSaveStateClicked()
        {
            prefsService.Save(data =>
            {
                data.playerData.nextEnergyPurposePackOffer = DateTime.MinValue;
            }, false);
            // Refreshes the label after the save, so it shows the reset date.
            SetTextForResetNextEnergyPurposePackButton();
        }

        private void HandleResetInterstitialLocalDataClicked()
        {
            // Clears both counters on the current interstitial data, then writes that data back
            // inside the save.
            var interstitialInfo = prefsService.Data.interstitials;
            interstitialInfo.lastSeenInterstitial = 0;
            interstitialInfo.interstitialsShownCount = 0;

            prefsService.Save(data =>
            {
                data.interstitials = interstitialInfo;
            }, false);
        }

        private void SetTextForResetNextEnergyPurposePackButton()
        {
            TMPro.TextMeshProUGUI text = resetNextEnergyPurposePackButton.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            // After a reset this shows the long date of DateTime.MinValue.
            string nextLongDateStr = PlayerData.nextEnergyPurposePackOffer.ToLongDateString();
            string buttonText = $"Next EnergyPurposePackOffer in {nextLongDateStr}. Reset?";

            text.text = buttonText;
        }
    }
}
