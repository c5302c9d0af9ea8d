/*
 * Debug panel that schedules a test notification through the injected notification service and
 * shows the service's debug output text, refreshing it at start and after each test is scheduled.
 */
using Alsanor.MinMVC;
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using PearlsPeril.Shared;

public class DebugNotificationsView : ContextBehaviour
{
    public TextMeshProUGUI outputLabel;

    public Button scheduleTestNotificationButton;

    [Inject]
    public INotificationService notificationService;

    void Start()
    {
        Context.Inject(this);

        scheduleTestNotificationButton.onClick.AddListener(ScheduleTestNotification);

        UpdateDebugLabel();
    }

    /// <summary>
    /// Refreshes the label right after scheduling so the output includes the new entry.
    /// </summary>
    void ScheduleTestNotification() {
        notificationService.AddTestNotification();
        UpdateDebugLabel();
    }

    private void UpdateDebugLabel() {
        outputLabel.text = notificationService.DebugOutput();
    }
}
