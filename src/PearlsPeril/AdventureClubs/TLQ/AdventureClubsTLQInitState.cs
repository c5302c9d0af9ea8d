/*
 * Shows a preloader and fetches quest data through the service; once data arrives it initialises
 * the view and fires InitComplete.
 */
using PearlsPeril.Backend;
using Alsanor.Signals;


namespace PearlsPeril.AdventureClubs.TLQ
{
	public class AdventureClubsTLQInitState : ATLQBaseState, ITLQState
	{
		public void OnEntry()
		{
			view.GetPreloaderView(this).Show();
			
			wooroutineRunner.StartWooroutine<AdventureClubsTlqResponseData>(tlqService.Show())
				.OnComplete += wooRoutine =>
				{
					// A null result leaves this state in place with the preloader still showing.
					if (wooRoutine.ReturnValue == null)
					{
						return;
					}
					
					view.Init();
					fsm.Fire(Trigger.InitComplete);
				};
		}
	}
}
