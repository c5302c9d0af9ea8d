/*
 * Declares per-option checks and toggles, and lists the notification types currently enabled.
 */
using System.Collections.Generic;

namespace PearlsPeril.Shared
{
    public interface INotificationOptions
    {
        bool IsEnabled(NotificationOption option);
        void Toggle(NotificationOption option);
        IEnumerable<LocalNotificationVO.Type> GetEnabledNotificationTypes();
    }
}
