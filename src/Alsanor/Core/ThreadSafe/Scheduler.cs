using System;
using Alsanor.ThreadSafe;

namespace Alsanor.Core.ThreadSafe {
	public static class Scheduler {
		// Queued actions run in the next Update of the scene's main-thread queue.
		public static void ExecuteOnMainThread(Action action) {
			MainThreadComputationQueue.Enqueue(action);
		}
	}
}
