// Stand-in for the Unity engine: the log, written to the engine's log event (the player prints it).
using System;

namespace UnityEngine
{
	public static class Debug
	{
		/// <summary>
		/// Always true in this stub; Unity gives true only in the Editor and in development builds.
		/// </summary>
		public static bool isDebugBuild { get { return true; } }

		public static ILogger unityLogger { get; } = new Logger();

		static void Write(object message, LogType type)
		{
			if (!unityLogger.logEnabled) return;
			string text = message?.ToString() ?? "Null";
			Engine.Write(text, type);
			Application.Report(text, type == LogType.Exception ? Environment.StackTrace : "", type);
		}

		public static void Log(object message) { Write(message, LogType.Log); }

		/// <summary>
		/// The context object is ignored, so no object is tied to the entry, unlike Unity, which
		/// links it for selection in the Editor console.
		/// </summary>
		public static void Log(object message, Object context) { Write(message, LogType.Log); }

		public static void LogFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Log); }

		public static void LogWarning(object message) { Write(message, LogType.Warning); }

		public static void LogWarning(object message, Object context) { Write(message, LogType.Warning); }

		public static void LogWarningFormat(string format, params object[] args) { Write(string.Format(format, args), LogType.Warning); }

		public static void LogError(object message) { Write(message, LogType.Error); }

		public static void LogError(object message, Object context) { Write(message, LogType.Error); }

		public static void LogException(Exception exception) { Write(exception, LogType.Exception); }

		public static void LogException(Exception exception, Object context) { Write(exception, LogType.Exception); }

		public static void Assert(bool condition) { if (!condition) Write("Assertion failed", LogType.Assert); }

		public static void Assert(bool condition, object message) { if (!condition) Write(message, LogType.Assert); }

		public static void DrawLine(Vector3 start, Vector3 end, Color color) { }

		public static void DrawLine(Vector3 start, Vector3 end, Color color, float duration) { }
	}

	public interface ILogger
	{
		bool logEnabled { get; set; }
	}

	class Logger : ILogger
	{
		public bool logEnabled { get; set; } = true;
	}
}
