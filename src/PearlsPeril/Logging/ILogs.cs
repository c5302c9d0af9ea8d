/*
 * Hands out named loggers and exposes the shared config and a set of appenders managed by type.
 */
namespace PearlsPeril.Logging
{
	public interface ILogs
	{
		LogsConfig Config { get; }

		ILog Get<T>();
		ILog Get(string name);

		void Warn(params object[] messages);

		bool HasAppender<T>() where T : ILogAppender;
		void AddAppender<T>() where T : ILogAppender;
		void RemoveAppender<T>() where T : ILogAppender;
	}
}
