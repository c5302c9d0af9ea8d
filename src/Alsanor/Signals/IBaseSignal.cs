/*
 * Common handle for signals, letting any signal drop all its listeners.
 */
namespace Alsanor.Signals
{
	public interface IBaseSignal
	{
		void RemoveAllListeners();
	}
}
