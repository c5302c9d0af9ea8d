/*
 * Debug panel for the daily deal. It can set a prediction with a typed offer id, shift the deal's
 * creation time, clear the last purchase time, and forget the daily deal's what's-new popup
 * record. A status label shows the deal status after updates raised by the controller, and after a
 * prediction or a failed input. The controller listener is added in Awake and removed in
 * OnDestroy.
 */
using PearlsPeril.DailyDeals;
using PearlsPeril.GameState;
using PearlsPeril.Magic8Ball;
using PearlsPeril.Shared;
using System;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    public class DebugMagic8BallView : ContextBehaviour
    {        
        [Inject]
        public IDailyDealModel dailyDealModel;

        [Inject]
        public IDailyDealController dailyDealController;

        [Inject]
        public IPlayerPrefsService playerPrefsService;

        [Inject]
        public IPPTime ppTime;

        [SerializeField]
        private InputField magic8BallDailyDealPrediction;

        [SerializeField]
        private Button updateMagic8BallPredictions;
        
        [SerializeField]
        private InputField calendarDayField;

        [SerializeField]
        private Button calendarDayButton;
        
        [SerializeField]
        private Button resetLastPurchaseButton;

        [SerializeField]
        private Button resetWhatsNewButton;

        [SerializeField]
        private TMPro.TextMeshProUGUI updateStatusLabel;

        void Awake()
        {          
            Context.Inject(this);

            // Subscribed before the first UpdateDailyDeal call below, so an update it raises can
            // reach the status label.
            dailyDealController.OnUpdate.AddListener(OnDailyDealUpdate);
            
            updateMagic8BallPredictions.onClick.AddListener(HandleUpdateMagic8BallPredictions);
            calendarDayButton.onClick.AddListener(UpdateCalendarDate);
            resetLastPurchaseButton.onClick.AddListener(ResetLastPurchase);
            resetWhatsNewButton.onClick.AddListener(ResetWhatsNewPopup);
            
            dailyDealController.UpdateDailyDeal();
        }

        private void UpdateCalendarDate()
        {
            int offerDuration;
            // The text is read as a number of seconds. Input that does not parse only changes the
            // label.
            bool result = Int32.TryParse(calendarDayField.text, out offerDuration);
            if (result)
            {
                var now = ppTime.GetUtcNow();
                // Sets creation to one day ago plus the given seconds. For example, 3600 gives a
                // deal created 23 hours ago; negative input pushes it further back.
                var adjustedCreatedAt = now.AddDays(-1).AddSeconds(offerDuration);
                dailyDealModel.InitTime(adjustedCreatedAt, now);
                dailyDealController.UpdateDailyDeal();
            }
            else 
            {
                updateStatusLabel.text = "could not parse time";
            }
        }
        
        private void OnDailyDealUpdate()
        {
            updateStatusLabel.text = dailyDealModel.DailyDeal.Status.ToString();
        }
        
        private void ResetLastPurchase()
        {
            // DateTime.MinValue leaves no recent purchase time, and the refresh below recomputes
            // the deal with it.
            dailyDealModel.LastPurchaseAt = DateTime.MinValue;
            dailyDealController.UpdateDailyDeal();
        }

        private void ResetWhatsNewPopup()
        {
            playerPrefsService.Save(data => {
                // Drops only the "daily_deal" entry, so other popups' records stay.
                data.whatsNewPopupInfo.lastShownData.Remove("daily_deal");
            }, true);
        }

        private void HandleUpdateMagic8BallPredictions()
        {           
            string offerIdValue = magic8BallDailyDealPrediction.text;

            if (!string.IsNullOrEmpty(offerIdValue))
            {
                // Doubled braces are literal braces in String.Format. The offer id is inserted
                // unquoted, so "42" gives { "offer_id": 42, ... }; a non-numeric id must be typed
                // with its own quotes to form valid JSON.
                string value = String.Format("{{ \"offer_id\": {0}, \"tracking_params\": {{\"item\":\"daily_deal\",\"group_id\":1 }} }}", offerIdValue);
                var magic8BallPredction = new Magic8BallPrediction("daily_deals", value, ppTime.GetUtcNow());
                dailyDealController.SetPrediction(magic8BallPredction);
                // The label is set straight away here rather than waiting for an OnUpdate event.
                updateStatusLabel.text = dailyDealModel.DailyDeal.Status.ToString();
            }
            else
            {
                updateStatusLabel.text = "Offer id not set!";
            }
        }

        private void OnDestroy()
        {
            // Removing the listener stops the controller from calling back into a destroyed view.
            // The check skips this when no controller was injected.
            if (dailyDealController != null)
            {
                dailyDealController.OnUpdate.RemoveListener(OnDailyDealUpdate);
            }
        }
    }
}
