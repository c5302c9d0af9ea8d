/*
 * Uses the number of scenes recorded in game data as progress, recounting each time a new scene is
 * added there and unsubscribing once the count reaches the configured amount; the command opens
 * the scene browser.
 */
using PearlsPeril.GameState;
using PearlsPeril.Localization;

namespace PearlsPeril.Shared
{
    public class PlayedScenesCountTask : MissionTask
    {
        public override string IconName
        {
            get { return "PP_04"; }
        }

        protected override void OnInit()
        {
            Command = new OpenSceneBrowserWithScene();
            this.sceneService.NewSceneAddedToGameData.AddListener(UpdateProgression);
        }

        protected override void UpdateProgression()
        {
            ProgressionAmount = sceneService.GameDataScenesCount;

            if (IsComplete)
            {
                sceneService.NewSceneAddedToGameData.RemoveListener(UpdateProgression);
            }
        }
    }
}
