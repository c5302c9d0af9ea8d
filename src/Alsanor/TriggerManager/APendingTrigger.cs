namespace Alsanor.TriggerManager
{
	/// <summary>
	/// A trigger whose work is done once Trigger returns; the manager does not wait for its
	/// CompletedSignal.
	/// </summary>
	public abstract class APendingTrigger : ATrigger
	{
	}
}
