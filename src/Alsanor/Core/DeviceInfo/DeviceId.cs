using System;
using UnityEngine;

namespace Alsanor.Core.DeviceInfo
{
	/// <summary>
	/// A random id made on first use and kept in the player prefs, so it stays for the install.
	/// </summary>
	public static class DeviceId
	{
		const string PREFS_KEY = "Alsanor unique device id string";

		public static string uniqueIdentifier
		{
			get
			{
				if (!PlayerPrefs.HasKey(PREFS_KEY))
				{
					PlayerPrefs.SetString(PREFS_KEY, Guid.NewGuid().ToString("N"));
					PlayerPrefs.Save();
				}
				return PlayerPrefs.GetString(PREFS_KEY);
			}
		}
	}
}
