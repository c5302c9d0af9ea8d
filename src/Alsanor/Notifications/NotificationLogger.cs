namespace Alsanor.Notifications
{
	public enum LogLevel
	{
		Debug,
		Info,
		Warning,
		Error
	}

	public static class NotificationLogger
	{
		public static void Log(LogLevel level, string message)
		{
			UnityEngine.Debug.Log("[Notifications] " + level + ": " + message);
		}
	}
}
