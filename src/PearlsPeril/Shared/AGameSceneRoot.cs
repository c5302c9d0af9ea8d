using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Backend;
using PearlsPeril.Config;
using PearlsPeril.GameState;
using PearlsPeril.HOScene;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.Downloads;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.Shared
{
	/// <summary>
	/// Base of the hidden-object, adventure and tournament game roots: loads the loading screen,
	/// the tap-to-start popup and the game's UI scenes, downloads and opens the scene, tells the
	/// server that a round starts and fetches the high scores.
	/// </summary>
	public abstract class AGameSceneRoot : ABaseSceneRoot
	{
		[Inject] public ISceneService sceneService;
		[Inject] public TrackingService trackingService;
		[Inject] public IGeneralBackendService backendService;
		[Inject] public IFacebookService facebookService;
		[Inject] public FriendsService friendsService;

		public string sceneIdToLoad;

		public readonly PPSignal tapToStartPressedSignal = new PPSignal();
		public readonly PPSignal<LoadProgress> loadingProgressSignal = new PPSignal<LoadProgress>();

		public GameSceneLocalization GameSceneLocalization { get; private set; }

		protected AGameSceneController controller;
		protected SceneGameData sceneGameData;
		protected SceneConfigEntry sceneConfig;
		protected HOSceneHighscoreEntry[] highscores;
		protected GameSceneLoaderResult loaderResult;

		protected abstract void Init();

		protected abstract void InitContext();

		protected abstract IEnumerator PlaySceneRoutine(string sceneIdToLoad);

		protected abstract void SaveAsRecentlyPlayedScene(string sceneId);

		protected override void Awake()
		{
			controller = GetComponent<AGameSceneController>();
			base.Awake();
		}

		protected override void Go()
		{
			StartCoroutine(GameRoutine());
		}

		private IEnumerator GameRoutine()
		{
			yield return LoadRequiredScenes();
			Init();
			yield return PlaySceneRoutine(sceneIdToLoad);
		}

		protected virtual IEnumerator LoadRequiredScenes()
		{
			Wooroutine<HOSceneLoadingRoot> loading = sceneManager.LoadSceneAndAwaitInitialization<HOSceneLoadingRoot>(true, true);
			yield return loading;
			loading.ReturnValue.Setup(this);

			Wooroutine<TapToStartPopupRoot> tapToStart = sceneManager.LoadSceneAndAwaitInitialization<TapToStartPopupRoot>(true, true);
			yield return tapToStart;
			tapToStart.ReturnValue.screenTappedSignal.AddListener(HandleTapToStartPressed);
		}

		/// <summary>
		/// Downloads the scene with its localization (and cliffhanger for adventure scenes), opens
		/// it additively and then sets up the context that needs the scene's objects.
		/// </summary>
		protected IEnumerator LoadGameSceneRoutine(string sceneId)
		{
			GameSceneLoader loader = new GameSceneLoader();
			Context.Inject(loader);

			Wooroutine<GameSceneLoaderResult> load = loader.LoadScene(sceneId, sceneConfig.IsAdventureScene, loadingProgressSignal.Dispatch);
			yield return load;

			loaderResult = load.ReturnValue;
			GameSceneLocalization = loaderResult.localization;
			SaveAsRecentlyPlayedScene(sceneId);
			InitContext();
		}

		/// <summary>
		/// Reports the round start to the server, which answers with the high scores; with a
		/// Facebook login the friends' scores for the scene replace them.
		/// </summary>
		protected virtual IEnumerator StartSceneRoutine(string sceneIdToLoad, bool isReplay = false)
		{
			Wooroutine<HOSceneStartResponse> start = backendService.HOSceneStart(sceneIdToLoad);
			yield return start;
			highscores = start.ReturnValue.highscores;

			if (facebookService.HasUserData)
			{
				Wooroutine<List<FBUser>> friends = friendsService.GetFacebookFriends(true);
				yield return friends;

				Wooroutine<HOSceneHighscoreResponse> friendScores = backendService.HOSceneHighscores(sceneIdToLoad, friends.ReturnValue.Select(f => f.id).ToList());
				yield return friendScores;
				highscores = friendScores.ReturnValue.highscores;
			}
		}

		/// <summary>
		/// Closes the loading screen and shows the game UI with its back button.
		/// </summary>
		protected void PrepareUiToGameStart(AGameSceneUIRoot uiRoot)
		{
			sceneManager.Get<HOSceneLoadingRoot>().CloseScreen();
			uiRoot.gameObject.SetActive(true);
			uiRoot.ActivateBackButton();
		}

		protected virtual void ShowTapToStartPanel()
		{
			HOSceneType sceneType = sceneConfig.IsAdventureScene ? HOSceneType.Adventure : HOSceneType.Default;
			sceneManager.Get<TapToStartPopupRoot>().Show(sceneIdToLoad, false, sceneType);
		}

		protected virtual void HandleTapToStartPressed()
		{
			tapToStartPressedSignal.Dispatch();
		}

		/// <summary>
		/// The pause button pauses the scene and opens the pause screen; closing it resumes, and
		/// quitting leaves for the scene whose root is T.
		/// </summary>
		public void SetupPauseUI<T>(AGameSceneController sceneController, AGameSceneUIRoot uiRoot, HOScenePauseUIRoot pauseUiRoot) where T : Alsanor.UnityFramework.ASceneRoot
		{
			uiRoot.pauseButton.onClick.AddListener(() => {
				sceneController.Pause();
				pauseUiRoot.Show();
			});
			pauseUiRoot.OnResumeButtonPressed += pauseUiRoot.Hide;
			pauseUiRoot.onDisabledSignal.AddListener(sceneController.Resume);
			pauseUiRoot.OnQuitButtonPressed += () => sceneManager.LoadScene<T>(false);
		}
	}
}
