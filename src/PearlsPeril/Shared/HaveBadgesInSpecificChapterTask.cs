/*
 * Counts the badges earned in the chapter given by the config's info and completes once that count
 * reaches the configured amount. The requirement text shows that amount, the command opens the
 * scene browser on the chapter, and every badge change recomputes the count until completion
 * unsubscribes.
 */
using PearlsPeril.GameState;

namespace PearlsPeril.Shared
{
    public class HaveBadgesInSpecificChapterTask : MissionTask
    {
        public override string RequirementInfo
        {
            get
            {
                return Config.amount.ToString();
            }
        }

        public override string IconName
        {
            get { return "PP_04"; }
        }

        protected override void OnInit()
        {
            Command = new OpenSceneBrowserWithChapter(Config.info.ToString());
            this.resourceManager.BadgesChanged += HandleBadgesChanged;
        }

        protected override void UpdateProgression()
        {
            var chapterNumber = SceneService.GetChapterNumber(Config.info.ToString());
            ProgressionAmount = sceneService.GetTotalBadgesForChapter(chapterNumber);

            if (IsComplete)
            {
                this.resourceManager.BadgesChanged -= HandleBadgesChanged;
            }
        }

        /// <summary>
        /// Ignores both arguments and recounts from the scene service.
        /// </summary>
        void HandleBadgesChanged(int newValue, int delta)
        {
            UpdateProgression();
        }
    }
}
