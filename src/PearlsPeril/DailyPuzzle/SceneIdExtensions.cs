/*
 * String extensions on scene ids that forward to SceneService for the chapter number and the scene
 * number.
 */
using PearlsPeril.Shared;

namespace PearlsPeril.DailyPuzzle
{
	public static class SceneIdExtensions
	{
		public static int GetChapterNumber(this string sceneId)
		{
			return SceneService.GetChapterNumber(sceneId);
		}

		public static int GetSceneNumber(this string sceneId)
		{
			return SceneService.GetSceneNumber(sceneId);
		}
	}
}
