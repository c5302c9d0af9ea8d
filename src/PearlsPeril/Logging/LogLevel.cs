namespace PearlsPeril.Logging
{
	/// <summary>
	/// Ordered by severity: a logger writes a message only when its level is at least the configured one.
	/// </summary>
	public enum LogLevel
	{
		Trace,
		Info,
		Warn,
		Error
	}
}
