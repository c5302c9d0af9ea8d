/*
 * A logger with four levels, each taking any number of values.
 */
namespace PearlsPeril.Logging
{
	public interface ILog
	{
		void Trace(params object[] messages);
		void Info(params object[] messages);
		void Warn(params object[] messages);
		void Error(params object[] messages);
	}
}
