/*
 * Receives each formatted log line together with its level.
 */
namespace PearlsPeril.Logging
{
	public interface ILogAppender
	{
		void Append(LogLevel level, string line);
	}
}
