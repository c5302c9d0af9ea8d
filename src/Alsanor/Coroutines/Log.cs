/*
 * Debug and Warning both pass through Send, which forwards to UnityLogReceiver only when the
 * severity reaches the static MinSeverity.
 */
namespace Alsanor.Utils
{
	/// <summary>
	/// The framework's own log; messages below MinSeverity are dropped.
	/// </summary>
	public static class Log
	{
		public static SeverityId MinSeverity = SeverityId.NotSet;

		public static void Debug(string message)
		{
			Send(message, SeverityId.Debug);
		}

		public static void Warning(string message)
		{
			Send(message, SeverityId.Warning);
		}

		static void Send(string message, SeverityId severity)
		{
			if (severity >= MinSeverity)
			{
				UnityLogReceiver.Log(message, severity);
			}
		}

		/// <summary>
		/// The format is applied before the severity check, so filtered messages still pay for
		/// formatting.
		/// </summary>
		public static void DebugFormatted(string format, params object[] args)
		{
			Debug(string.Format(format, args));
		}
	}
}
