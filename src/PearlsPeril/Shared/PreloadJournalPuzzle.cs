/*
 * Once per session, queues the journal puzzle at scene 6 of the first chapter that still has one
 * pending, then starts the preloader. With no pending chapter, nothing is queued or started.
 */
using System.Linq;
using PearlsPeril.Puzzle;
using Alsanor.MinMVC;

namespace PearlsPeril.Shared
{
	public class PreloadJournalPuzzle
	{
		private const string PRELOAD_CHECK_KEY = "PRELOAD_JOURNAL_PUZZLE";

		[Inject] public IAssetsPreloader assetsPreloader;
		[Inject] public ISceneService sceneService;
		[Inject] public ISessionService sessionService;

		public void Execute()
		{
			if (sessionService.HasSessionFlag(PRELOAD_CHECK_KEY))
			{
				return;
			}
			sessionService.SetSessionFlag(PRELOAD_CHECK_KEY);

			var firstChapterIdWithPendingJournalPuzzle = sceneService.ChapterIdListWithPendingJournalPuzzle.FirstOrDefault();

			if (firstChapterIdWithPendingJournalPuzzle != null)
			{
				var sceneId = SceneService.GetSceneId(firstChapterIdWithPendingJournalPuzzle, 6);
				var journalPuzzlePath = PuzzleLoader.JournalPuzzlePath(sceneId);
				assetsPreloader.QueueLoad(journalPuzzlePath);
				assetsPreloader.StartQueueProcessor();
			}
		}
	}
}
