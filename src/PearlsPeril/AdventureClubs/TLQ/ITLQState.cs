/*
 * Defines state hooks: every state has an exit hook that is told whether it is a re-entry, entry
 * hooks take zero, one or two arguments, and internal transitions receive the Trigger.
 */
namespace PearlsPeril.AdventureClubs.TLQ
{
	public interface ITLQBaseState
	{
		void OnExit(bool isReentry);
	}

	public interface ITLQState : ITLQBaseState
	{
		void OnEntry();
	}

	public interface ITLQState<T> : ITLQBaseState
	{
		void OnEntry(T arg);
	}

	public interface ITLQState<TArg0, TArg1> : ITLQBaseState
	{
		void OnEntry(TArg0 arg0, TArg1 arg1);
	}

	public interface ITLQInternalTransition
	{
		void OnInternalTransition(Trigger trigger);
	}

	public interface ITLQInternalTransition<TParameter>
	{
		void OnInternalTransition(TParameter arg, Trigger trigger);
	}
}
