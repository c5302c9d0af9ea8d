namespace Alsanor.Utils
{
	public static class Log
	{
		public static SeverityId MinSeverity;

		public static void Debug(string message)
		{
			if (SeverityId.Debug < MinSeverity) return;
			UnityLogReceiver.Log(message, SeverityId.Debug);
		}

		public static void DebugFormatted(string format, params object[] args)
		{
			Debug(string.Format(format, args));
		}
	}
}
