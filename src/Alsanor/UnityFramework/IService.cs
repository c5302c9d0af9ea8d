/*
 * Service with a signal awaited for initialisation, and a reset.
 */
using Alsanor.Signals;

namespace Alsanor.UnityFramework
{
	public interface IService
	{
		AwaitSignal OnInitialisedSignal { get; }

		void Reset();
	}
}
