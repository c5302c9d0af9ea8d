/*
 * Tracks whether any unlocked chapter's scene number 6 holds exactly 2 clues, reporting progress
 * as 0 or 1. Init points the command at that scene of the first chapter in the scene service's
 * pending list, or at the scene browser when the list is empty, then subscribes to clue changes; a
 * change in any scene numbered 6 recomputes progress, and completion drops the subscription.
 */
using PearlsPeril.GameState;
using System.Linq;

namespace PearlsPeril.Shared
{
    public class HaveACompletedPuzzleTask : MissionTask
    {
        public override string IconName
        {
            get { return "PP_19"; }
        }

        protected override void OnInit()
        {
            var chapter = this.sceneService.ChapterIdListWithPendingJournalPuzzle.FirstOrDefault();
            if (!chapter.IsNullOrEmpty())
            {
                var sceneId = SceneService.GetSceneId(chapter, 6);
                Command = new OpenJournalWithScene(sceneId);
            }
            else
            {
                Command = new OpenSceneBrowserWithScene();
            }
            this.sceneService.ClueValueChangedInSceneGameData.AddListener(HandleClueValueChanged);
        }

        protected override void UpdateProgression()
        {
            var amount = 0;
            // Scans chapters 1 through the last unlocked one; with last unlocked 3 and only
            // chapter 2 matching, amount ends at 1.
            for (int i = 1; i <= sceneService.LastUnlockedChapterNumber; i++)
            {
                var journal = sceneService.GetSceneGameDataFromChapterAndSceneNumber(i, 6);

                if (journal != null && journal.clues == 2)
                {
                    amount = 1;
                }
            }

            ProgressionAmount = amount;

            if (IsComplete){ sceneService.ClueValueChangedInSceneGameData.RemoveListener(HandleClueValueChanged); }
        }

        private void HandleClueValueChanged(string sceneId)
        {
            if (SceneService.GetSceneNumber(sceneId) == 6)
            {
                UpdateProgression();
            }
        }
    }
}
