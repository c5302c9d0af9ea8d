using System;
using System.IO;
using UnityEngine;

namespace Alsanor.Services.Tracking.Tools
{
	public static class Statistics
	{
		/// <summary>
		/// The app's data folder is made when the app is installed, so its age is the app's age.
		/// </summary>
		public static TimeSpan SinceAppInstall()
		{
			return DateTime.UtcNow - Directory.GetCreationTimeUtc(Application.persistentDataPath);
		}
	}
}
