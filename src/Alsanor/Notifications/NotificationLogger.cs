/*
 * Forwards messages at or above LogLevel to LogHandler; the Debug default passes everything, and
 * without subscribers nothing happens.
 */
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
		public static LogLevel LogLevel = LogLevel.Debug;

		public static event System.Action<LogLevel, string> LogHandler;

		public static void Log(LogLevel level, string message)
		{
			if (level >= LogLevel && LogHandler != null)
			{
				LogHandler(level, message);
			}
		}
	}
}
