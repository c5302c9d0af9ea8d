/*
 * Opens the journal scene focused on a given scene id and, once the journal closes, refreshes the
 * island UI's journal notification through a one-shot listener.
 */
namespace PearlsPeril.Shared
{
	using Alsanor.UnityFramework;
	using PearlsPeril.Island;
	using PearlsPeril.Journal;
	
	public class OpenJournalWithScene : MissionTaskCommand
	{
		private readonly string sceneId;

		public OpenJournalWithScene(string sceneId)
		{
			this.sceneId = sceneId;
		}

		public override void Execute()
		{
			IslandUIRoot islandUIRoot = sceneManager.Get<IslandUIRoot>();

			System.Action journalCloseCallback = islandUIRoot.islandUIView.SetupJournalNotification;

			sceneManager.LoadScene<JournalRoot>(true, root => {
				root.sceneIdToLoad = sceneId;
				root.closedSignal.AddListenerOnce(journalCloseCallback);
			});
		}
	}
}
