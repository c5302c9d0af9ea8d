/*
 * Sends a message to the Unity console by severity; any severity other than Warning or Error is
 * logged as a plain message.
 */
using UnityEngine;

namespace Alsanor.Utils {
	public static class UnityLogReceiver {
		public static void Log(string message, SeverityId severity) {
			switch (severity) {
			case SeverityId.Warning:
				UnityEngine.Debug.LogWarning(message);
				break;
			case SeverityId.Error:
				UnityEngine.Debug.LogError(message);
				break;
			default:
				UnityEngine.Debug.Log(message);
				break;
			}
		}
	}
}
