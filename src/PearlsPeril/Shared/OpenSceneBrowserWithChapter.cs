/*
 * Opens the scene browser focused on the first scene of a chapter, with the scene id built from
 * the chapter id and index 1.
 */
namespace PearlsPeril.Shared
{
	using Alsanor.UnityFramework;
    using PearlsPeril.SceneBrowser;

	public class OpenSceneBrowserWithChapter : MissionTaskCommand
	{
		private readonly string chapterId;

		public OpenSceneBrowserWithChapter(string chapterId)
		{
			this.chapterId = chapterId;
		}

		public override void Execute()
		{
			string sceneId = SceneService.GetSceneId(chapterId, 1);
            sceneManager.LoadScene<SceneBrowserRoot>(false, root => {
				root.SceneIdToFocus = sceneId;
			});
		}
	}
}
