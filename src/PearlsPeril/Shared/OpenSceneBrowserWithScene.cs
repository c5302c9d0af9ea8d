/*
 * Opens the scene browser and hands it a scene id to focus, which is null when the command was
 * built without one.
 */
namespace PearlsPeril.Shared
{
	using Alsanor.UnityFramework;
	using PearlsPeril.SceneBrowser;
	
	public class OpenSceneBrowserWithScene : MissionTaskCommand
	{
		private readonly string sceneId;

		public OpenSceneBrowserWithScene(string sceneId = null)
		{
			this.sceneId = sceneId;
		}

		public override void Execute()
		{
			sceneManager.LoadScene<SceneBrowserRoot>(false, root => {
				root.SceneIdToFocus = sceneId;
			});
		}
	}
}
