/*
 * Exclude takes a full path and, as written, does nothing with it.
 */
using UnityEngine;

namespace Alsanor.Utils {
	public static class IcloudBackup {

		public static void Exclude(string fullPath) {
		}
	}
}
