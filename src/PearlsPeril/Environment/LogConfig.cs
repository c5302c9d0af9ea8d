/*
 * Editor-creatable asset holding log settings: the level, a stack trace option, which appenders
 * are on, Unity output, and a separate level and socket port for the WDK log.
 */
using System;
using PearlsPeril.Logging;
using UnityEngine;
using Alsanor.Core.Utilities;
using Alsanor.Utils;

/// <summary>
/// Configuration for all log files.
/// </summary>
namespace PearlsPeril.Environment
{
	[CreateAssetMenu]
	public class LogConfig : ScriptableObject
	{
		
		[Header ("Log Config")]
		public LogLevel logLevel;
		public bool allStackTraces;
		
		[Header ("Appenders")]
		public bool unityConsole;
		public bool server;
		public bool file;
		
		[Header ("Unity Debug")]
		public bool enableUnityOutput;

		[Header ("WDK Log")]
		public SeverityId wdkLogLevel;
		public int socketPort = 1234;
	}

}
