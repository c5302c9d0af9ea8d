/*
 * Sends each log line to the Unity console; Trace and Info both go to Debug.Log.
 */
using UnityEngine;

namespace PearlsPeril.Logging
{
	public class ConsoleAppender : ILogAppender
	{
		public void Append(LogLevel level, string line)
		{
			switch (level)
			{
				case LogLevel.Error: Debug.LogError(line); break;
				case LogLevel.Warn: Debug.LogWarning(line); break;
				default: Debug.Log(line); break;
			}
		}
	}
}
