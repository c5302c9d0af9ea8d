/*
 * Pending while the session's displayHelpShiftConversation flag is set. Running it clears that
 * flag, sets OverrideNecessaryRestart, opens the conversation through helpshiftService and signals
 * completion at once, without waiting for the conversation to close.
 */
using Alsanor.MinMVC;
using PearlsPeril.HelpShift;
using Alsanor.TriggerManager;

namespace PearlsPeril.Shared
{
	public class HelpShiftConversationTrigger : ATrigger
	{
		[Inject] public SessionService sessionService;
		[Inject] public IHelpshiftService helpshiftService;
		public override bool IsFinal
		{
			get
			{
				return true;
			}
		}

		public override void Trigger()
		{
			sessionService.displayHelpShiftConversation = false;
            sessionService.OverrideNecessaryRestart = true;
            helpshiftService.ShowConversation();
	    CompletedSignal.Dispatch();
		}

		public override bool IsPending
		{
			get
			{
				return sessionService.displayHelpShiftConversation;
			}
		}
	}
}
