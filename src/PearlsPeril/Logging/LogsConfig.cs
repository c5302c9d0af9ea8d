/*
 * Settings read on every Write; the minimum level starts at Trace.
 */
namespace PearlsPeril.Logging
{
	public class LogsConfig
	{
		public LogLevel LogLevel = LogLevel.Trace;
		public bool AllStackTraces;
	}
}
