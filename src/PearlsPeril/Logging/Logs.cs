/*
 * Every Get call creates a new NamedLog that holds only its name and this Logs instance, so
 * loggers keep no state of their own. Each logging call goes through Write, which filters by
 * Config.LogLevel, builds one line and passes it to every appender. A ConsoleAppender is present
 * from the start, AddAppender adds at most one instance per type, and RemoveAppender drops every
 * instance of that type.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace PearlsPeril.Logging
{
	/// <summary>
	/// Hands out named loggers that share one config and one list of appenders, so a change made
	/// here (level, appenders) applies to every logger at once.
	/// </summary>
	public class Logs : ILogs
	{
		private readonly List<ILogAppender> appenders = new List<ILogAppender> { new ConsoleAppender() };
		private readonly ILog defaultLog;

		public Logs()
		{
			// Logs.Warn writes through this logger, so its lines carry the name "Logs".
			defaultLog = Get("Logs");
		}

		public LogsConfig Config { get; } = new LogsConfig();

		public ILog Get<T>()
		{
			return Get(typeof(T).Name);
		}

		public ILog Get(string name)
		{
			return new NamedLog(name, this);
		}

		public void Warn(params object[] messages)
		{
			defaultLog.Warn(messages);
		}

		public bool HasAppender<T>() where T : ILogAppender
		{
			// OfType also matches subclasses of T, so a derived appender counts as present.
			return appenders.OfType<T>().Any();
		}

		public void AddAppender<T>() where T : ILogAppender
		{
			if (!HasAppender<T>())
			{
				// Activator.CreateInstance needs a public parameterless constructor on T and
				// throws without one.
				appenders.Add(Activator.CreateInstance<T>());
			}
		}

		public void RemoveAppender<T>() where T : ILogAppender
		{
			// The "is T" test also removes appenders whose type derives from T.
			appenders.RemoveAll(a => a is T);
		}

		internal void Write(string name, LogLevel level, object[] messages)
		{
			// Levels that order below the configured minimum are dropped before any formatting is
			// done.
			if (level < Config.LogLevel)
			{
				return;
			}

			// For example, Warn("a", null, 3) on a logger named "Shop" gives "[Warn] Shop: a null
			// 3", because a null value prints as the word null.
			var line = string.Format("[{0}] {1}: {2}", level, name, string.Join(" ", messages.Select(m => m == null ? "null" : m.ToString())));
			if (Config.AllStackTraces)
			{
				line += System.Environment.NewLine + System.Environment.StackTrace;
			}

			// Iterating over a copy lets an appender add or remove appenders during Append without
			// breaking the loop.
			foreach (var appender in appenders.ToArray())
			{
				appender.Append(level, line);
			}
		}

		private class NamedLog : ILog
		{
			private readonly string name;
			private readonly Logs logs;

			public NamedLog(string name, Logs logs)
			{
				this.name = name;
				this.logs = logs;
			}

			public void Trace(params object[] messages) { logs.Write(name, LogLevel.Trace, messages); }
			public void Info(params object[] messages) { logs.Write(name, LogLevel.Info, messages); }
			public void Warn(params object[] messages) { logs.Write(name, LogLevel.Warn, messages); }
			public void Error(params object[] messages) { logs.Write(name, LogLevel.Error, messages); }
		}
	}
}
