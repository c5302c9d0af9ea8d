namespace Alsanor.Utils
{
	public static class Log
	{
		public static void Debug(string message)
		{
			UnityLogReceiver.Log(message, SeverityId.Debug);
		}

		public static void DebugFormatted(string format, params object[] args)
		{
			Debug(string.Format(format, args));
		}
	}
}
