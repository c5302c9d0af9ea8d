/*
 * File helpers that fail quietly or with a sentinel: Touch ignores every exception, and a missing
 * or unreadable file reads as DateTime.MinValue.
 */
using System;
using System.IO;

namespace Alsanor.Utils
{
	public class FileUtils
	{
		public static void Touch(string fileName) {
			try {
				if (!File.Exists(fileName)) {
					FileStream f = File.Open(fileName, FileMode.CreateNew, FileAccess.ReadWrite, FileShare.ReadWrite);
					f.Close();
					f.Dispose();
				}
				File.SetLastWriteTimeUtc(fileName, DateTime.UtcNow);
			} catch { }
		}

		public static DateTime GetLastWriteUtcTime(string fileName) {
			try {
				return File.Exists(fileName) ? File.GetLastWriteTimeUtc(fileName) : DateTime.MinValue;
			} catch {
				return DateTime.MinValue;
			}
		}

		/// <summary>
		/// Catches nothing, so a failing delete throws to the caller after the warning is logged.
		/// </summary>
		public static void SafeDeleteFile(string fileName) {
			if (File.Exists(fileName)) {
				Log.Warning("removing " + fileName);
				File.Delete(fileName);
			}
		}
	}
}
