/*
 * Shows the prequest top text, the members bar built from current service data, the help button
 * and the task list.
 */
namespace PearlsPeril.AdventureClubs.TLQ
{
	public class AdventureClubsTLQPrequestState : ATLQBaseState, ITLQState
	{
		public void OnEntry()
		{
			view.GetPrequestTopText(this).Show();
			view.GetMembersBarView(this).Show(tlqService.Data.challenge.members, tlqService.Data.crest_id, false);
			view.GetHelpButtonView(this).Show();
			view.GetTasksView(this).Show();
		}
	}
}
