/*
 * Tracks the clue count of the one scene named by the config's info, whose localized name forms
 * the requirement text. Clue-change notifications for other scene ids are ignored; a match
 * recomputes progress, and reaching the configured amount removes the listener.
 */
using PearlsPeril.Localization;

namespace PearlsPeril.Shared
{
    public class HaveCluesInSceneTask : MissionTask
    {
        public override string RequirementInfo { get { return localizationService.GetText("scene." + Config.info); } }

        public override string IconName
        {
            get { return "PP_19"; }
        }

        protected override void OnInit()
        {
            Command = new OpenSceneBrowserWithScene(Config.info.ToString());
            sceneService.ClueValueChangedInSceneGameData.AddListener(HandleClueValueChanged);
        }

        protected override void UpdateProgression()
        {
            var scene = sceneService.GetSceneGameDataFromSceneId(Config.info.ToString());
            // A scene with no game data yet counts as 0 clues.
            ProgressionAmount = scene == null ? 0 : scene.clues;

            if (IsComplete)
            {
                sceneService.ClueValueChangedInSceneGameData.RemoveListener(HandleClueValueChanged);
            }
        }

        void HandleClueValueChanged(string sceneId)
        {
            if (sceneId == Config.info.ToString())
            {
                UpdateProgression();
            }
        }
    }
}
