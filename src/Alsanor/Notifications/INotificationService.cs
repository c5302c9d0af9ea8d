/*
 * Schedules, cancels and clears local notifications and reports launches from one.
 */
namespace Alsanor.Notifications
{
	public interface INotificationService
	{
		void Schedule(NotificationSettings settings);
		void CancelAll();
		void ClearAll();
		void Cancel(int id);
		bool CheckForLaunchFromNotification(out string userInfo);
	}
}
