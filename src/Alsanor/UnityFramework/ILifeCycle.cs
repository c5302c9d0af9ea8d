/*
 * Signals for the app becoming active, going inactive and quitting.
 */
using Alsanor.Signals;

namespace Alsanor.UnityFramework
{
	public interface ILifeCycle
	{
		PPSignal DidBecameActiveSignal { get; }
		PPSignal WillBecomeInactiveSignal { get; }
		PPSignal QuitSignal { get; }
	}
}
