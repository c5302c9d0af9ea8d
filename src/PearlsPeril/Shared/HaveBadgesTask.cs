/*
 * Mirrors the player's overall badge total into progress, refreshing on every badge change and
 * unsubscribing once the total reaches the configured amount; the command opens the scene browser
 * without a preset scene.
 */
using PearlsPeril.GameState;

namespace PearlsPeril.Shared
{
    public class HaveBadgesTask : MissionTask
    {
        public override string IconName
        {
            get { return "PP_04"; }
        }

        protected override void OnInit()
        {
            Command = new OpenSceneBrowserWithScene();
            this.resourceManager.BadgesChanged += HandleBadgesChanged;
        }

        protected override void UpdateProgression()
        {
            ProgressionAmount = resourceManager.Badges;
            if (IsComplete)
            {
                this.resourceManager.BadgesChanged -= HandleBadgesChanged;
            }
        }

        void HandleBadgesChanged(int newValue, int delta)
        {
            UpdateProgression();
        }
    }
}
