namespace Alsanor.Notifications
{
	/// <summary>
	/// Hands every call to the platform's notification service; without an OS to schedule with,
	/// that is the NullNotificationService.
	/// </summary>
	public static class NotificationService
	{
		static readonly INotificationService service = new NullNotificationService();

		public static event System.Action<string> DidLaunchFromNotification;

		public static void Schedule(NotificationSettings settings)
		{
			service.Schedule(settings);
		}

		public static void CancelAll()
		{
			service.CancelAll();
		}

		public static void ClearAll()
		{
			service.ClearAll();
		}

		public static void Cancel(int id)
		{
			service.Cancel(id);
		}

		public static bool CheckForLaunchFromNotification(out string userInfo)
		{
			return service.CheckForLaunchFromNotification(out userInfo);
		}
	}
}
