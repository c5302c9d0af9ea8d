/*
 * Mirrors the high score of the scene named by the config's info into progress, with the scene's
 * localized name as the requirement text. Only high-score changes for that scene id trigger a
 * refresh, and the listener is removed once the score reaches the configured amount.
 */
using PearlsPeril.Localization;

namespace PearlsPeril.Shared
{
    public class HaveHighscoreInSceneTask : MissionTask
    {
        public override string RequirementInfo { get { return localizationService.GetText("scene." + Config.info); } }

        public override string IconName
        {
            get { return "PP_04"; }
        }

        protected override void OnInit()
        {
            Command = new OpenSceneBrowserWithScene(this.Config.info.ToString());
            sceneService.HighscoreValueChangedInSceneGameData.AddListener(HandleHighscoreAmountChanged);
        }

        protected override void UpdateProgression()
        {
            var scene = sceneService.GetSceneGameDataFromSceneId(Config.info.ToString());
            // A missing scene and a score of zero or below both give 0, so progress never goes
            // negative.
            ProgressionAmount = scene == null || scene.hscore <= 0 ? 0 : scene.hscore;

            if (IsComplete)
            {
                sceneService.HighscoreValueChangedInSceneGameData.RemoveListener(HandleHighscoreAmountChanged);
            }
        }

        void HandleHighscoreAmountChanged(string sceneId)
        {
            if (sceneId == Config.info.ToString())
            {
                UpdateProgression();
            }
        }
    }
}
