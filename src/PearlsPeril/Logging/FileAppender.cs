using System.IO;
using UnityEngine;

namespace PearlsPeril.Logging
{
	/// <summary>
	/// Appends every line to game.log in the persistent data folder.
	/// </summary>
	public class FileAppender : ILogAppender
	{
		private readonly string path = Path.Combine(Application.persistentDataPath, "game.log");

		public void Append(LogLevel level, string line)
		{
			File.AppendAllText(path, line + System.Environment.NewLine);
		}
	}
}
