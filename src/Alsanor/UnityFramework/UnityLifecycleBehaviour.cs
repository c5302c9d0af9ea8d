/*
 * Turns Unity's pause and quit callbacks into signals: pausing dispatches WillBecomeInactive,
 * resuming DidBecameActive and quitting QuitSignal.
 */
using UnityEngine;
using Alsanor.Signals;

namespace Alsanor.UnityFramework
{
	public class UnityLifecycleBehaviour : MonoBehaviour, ILifeCycle
	{
		public PPSignal DidBecameActiveSignal { get; } = new PPSignal();
		public PPSignal WillBecomeInactiveSignal { get; } = new PPSignal();
		public PPSignal QuitSignal { get; } = new PPSignal();

		void OnApplicationPause(bool paused)
		{
			(paused ? WillBecomeInactiveSignal : DidBecameActiveSignal).Dispatch();
		}

		void OnApplicationQuit()
		{
			QuitSignal.Dispatch();
		}
	}
}
