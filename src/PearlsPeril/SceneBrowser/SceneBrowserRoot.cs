using System.Collections;
using PearlsPeril.Shared;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.SceneBrowser
{
	/// <summary>
	/// Opens the chapter and scene browser on the chapter of the scene to focus (the given one,
	/// else the last played, else the furthest playable), or on the thank-you item.
	/// </summary>
	public class SceneBrowserRoot : ASceneRoot
	{
		[Inject] public ISceneService sceneService;

		public SceneBrowserView SceneBrowserView;

		public string SceneIdToFocus;
		public bool LoadThankYou;

		protected override void OnEnable()
		{
			onBackButtonSignal.AddListener(SceneBrowserView.HandleBackButton);
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			onBackButtonSignal.RemoveListener(SceneBrowserView.HandleBackButton);
			base.OnDisable();
		}

		protected override void Go()
		{
			StartCoroutine(FocusRoutine());
		}

		private IEnumerator FocusRoutine()
		{
			yield return SceneBrowserView.Init();

			if (LoadThankYou)
			{
				// The thank-you item follows the last chapter.
				SceneBrowserView.SnapChapter(sceneService.ScenesConfigChaptersCount + 1);
				yield break;
			}

			string sceneId = string.IsNullOrEmpty(SceneIdToFocus) ? sceneService.LastPlayedSceneId ?? sceneService.FurthestUnlockedPlayableScene : SceneIdToFocus;
			AwaitSignal populated = new AwaitSignal(SceneBrowserView.scenesPopulatedSignal);
			SceneBrowserView.SnapChapter(SceneService.GetChapterNumber(sceneId));
			yield return populated.Await();
			SceneBrowserView.SnapToScene(sceneId);
		}
	}
}
