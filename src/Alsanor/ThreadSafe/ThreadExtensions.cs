/*
 * Tells whether a thread equals the one Unity3D.Threads records as the main thread.
 */
using System.Threading;

namespace Alsanor.ThreadSafe {
	public static class ThreadExtensions {
		public static bool IsMainThread(this Thread t) {
			return t.Equals(Unity3D.Threads.MainThread);
		}
	}
}
