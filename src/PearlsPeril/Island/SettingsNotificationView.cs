/*
 * Shows one toggle button per notification option and keeps each toggle's look in step with the
 * injected notification options. Toggle states are read once in Awake and again after every click.
 * Click handlers are subscribed while the view is enabled and unsubscribed when it is disabled.
 */
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
    public class SettingsNotificationView : ContextBehaviour
    {
        [SerializeField] private NotificationOptionToggleButton[] notificationOptionToggles;
        
        [Inject] public INotificationOptions notificationOptions;

        private void Awake()
        {
            Context.Inject(this);
            UpdateToggleStates();
        }

        private void UpdateToggleStates()
        {
            // Each toggle takes its state from the service by its own option, so the service stays
            // the source of truth.
            foreach (var toggle in notificationOptionToggles)
            {
                var isOn = notificationOptions.IsEnabled(toggle.option);
                toggle.SetToggled(isOn);
            }
        }

        private void OnEnable()
        {
            foreach (var toggle in notificationOptionToggles)
                toggle.onClick += ToggleNotificationOption;
        }

        /// <summary>
        /// Matches the subscription in OnEnable, so a disabled view does not react and repeated
        /// enable cycles do not add handlers twice.
        /// </summary>
        private void OnDisable()
        {
            foreach (var toggle in notificationOptionToggles)
                toggle.onClick -= ToggleNotificationOption;
        }

        private void ToggleNotificationOption(NotificationOption option)
        {
            notificationOptions.Toggle(option);
            // Refreshes every toggle from the service, not only the one that was clicked.
            UpdateToggleStates();
        }
    }
}
