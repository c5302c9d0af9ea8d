/*
 * Holds a connectivity flag together with the UTC time at which it was recorded.
 */
using System;

namespace Alsanor.ThreadSafe {
	public struct ConnectivityInfo {

		public DateTime CreationUtcDateTime;
		public bool HasConnectivity;

		public ConnectivityInfo(bool HasConnectivity, DateTime CreationUtcDateTime) {
			this.HasConnectivity = HasConnectivity;
			this.CreationUtcDateTime = CreationUtcDateTime;
		}
	}
}
