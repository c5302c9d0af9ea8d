/*
 * Reports 1 once the chapter given by the config's info is unlocked, refreshing only when that
 * chapter id is announced as unlocked and unsubscribing on completion; the command opens the scene
 * browser on that chapter.
 */
namespace PearlsPeril.Shared
{
    public class HaveUnlockedChapterTask : MissionTask
    {
        public override string IconName
        {
            get { return "PP_16"; }
        }

        protected override void OnInit()
        {
            Command = new OpenSceneBrowserWithChapter(Config.info.ToString());
            this.sceneService.ChapterUnlocked.AddListener(HandleChapterUnlocked);
        }

        protected override void UpdateProgression()
        {
            var chapter = SceneService.GetChapterNumber(Config.info.ToString());
            // Chapter 3 with last unlocked chapter 4 gives 1; with last unlocked 2 it gives 0.
            ProgressionAmount = chapter > this.sceneService.LastUnlockedChapterNumber ? 0 : 1;
            if (IsComplete)
            {
                this.sceneService.ChapterUnlocked.RemoveListener(HandleChapterUnlocked);
            }
        }

        void HandleChapterUnlocked(string chapterId)
        {
            if (chapterId == Config.info.ToString())
            {
                UpdateProgression();
            }
        }
    }
}
