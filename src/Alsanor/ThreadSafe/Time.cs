/*
 * Reads local and UTC clock time behind a shared lock and converts times to whole seconds since
 * the Unix epoch.
 */
using System;

namespace Alsanor.ThreadSafe {
	public static class Time {

		static readonly DateTime JANUARY_FIRST_1970 = new DateTime(1970, 1, 1);
		static readonly object Lock = new object();

		public static DateTime Now() {
			lock (Lock) {
				return DateTime.Now;
			}
		}

		public static DateTime UtcNow() {
			return Now().ToUniversalTime();
		}

		public static int EpochTime() {
			// The cast truncates toward zero: 100.9 seconds after the epoch gives 100.
			return (int) UtcNow().Subtract(JANUARY_FIRST_1970).TotalSeconds;
		}

		public static int EpochTime(DateTime time) {
			return (int) time.Subtract(JANUARY_FIRST_1970).TotalSeconds;
		}
	}
}
