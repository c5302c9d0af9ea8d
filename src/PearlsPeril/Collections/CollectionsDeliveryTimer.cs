/*
 * Counts down the pending collection delivery on screen and asks the controller to refresh once
 * the countdown reaches zero. OnEnable calls InitTimers, which copies the total delivery time and
 * the time left from the injected model, but only when a delivery is pending. Update then
 * subtracts frame time, shows the remainder as hours:minutes:seconds and sets the progress fill to
 * the time left divided by the total.
 */
using System;
using PearlsPeril.Shared;
using Shared.Scripts;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Collections
{
    public class CollectionsDeliveryTimer : ContextBehaviour
    {
        [Inject] public CollectionsModel collectionsModel;
        [Inject] public CollectionsController collectionsController;

        [SerializeField] private Image progressBarFill;
        [SerializeField] private TextMeshProUGUI progressBarLabel;

        private float secondsLeft;
        private int deliveryTimeInSeconds;
        private bool sentNotification;

        void Awake()
        {
            Context.Inject(this);
        }

        void OnEnable()
        {
            InitTimers();
        }

        public void InitTimers()
        {
            if (collectionsModel.HasPendingDelivery)
            {
                deliveryTimeInSeconds = collectionsModel.ItemDeliveryTimeInSeconds();
                secondsLeft = collectionsModel.GetPendingDeliveryTimeLeft();
                sentNotification = false;
            }
        }

        void Update()
        {
            // sentNotification is reset only when a pending delivery is loaded, so each delivery refreshes only once.
            if (secondsLeft <= 0)
            {
                if (sentNotification)
                {
                    return;
                }

                // If no delivery has ever been loaded, secondsLeft starts at 0, so this branch
                // dispatches one refresh on the first frame.
                sentNotification = true;
                collectionsController.refreshSignal.Dispatch();
            }
            else
            {
                // Clamped at zero so the label never shows a negative time, and the next frame
                // takes the refresh branch.
                secondsLeft = Math.Max(0, secondsLeft - Time.deltaTime);
                var timeSpan = TimeSpan.FromSeconds(secondsLeft);
                var timeLeft = string.Format("{0:D2}:{1:D2}:{2:D2}", timeSpan.Hours, timeSpan.Minutes,
                    timeSpan.Seconds);
                progressBarLabel.text = timeLeft;

                // The fill runs from 1 down to 0; with 3600 seconds in total and 900 left it is
                // 0.25.
                var normalizedValue = secondsLeft / deliveryTimeInSeconds;
                progressBarFill.fillAmount = normalizedValue;
            }
        }
    }
}
