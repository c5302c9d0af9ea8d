using System.Collections;
using PearlsPeril.GameState;
using PearlsPeril.GameStateServices;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.Island
{
	/// <summary>
	/// The player's own island: loads the iso scenes with the player's game data, then the HUD,
	/// feeds the loading screen until the island is built, closes it and starts the popup
	/// triggers.
	/// </summary>
	public class IslandRoot : AIslandRoot
	{
		[Inject] public IGameStateService gameStateService;
		[Inject] public IIslandModel islandModel;
		[Inject] public IIsoLoaderService isoLoaderService;

		/// <summary>
		/// Dispatched once the island is built and the HUD is interactive.
		/// </summary>
		public readonly AwaitSignal onFinishedLoading = new AwaitSignal();

		private IsoGameData isoGameData;

		/// <summary>
		/// The player's saved game unless other data was handed over.
		/// </summary>
		public override IsoGameData IsoGameData
		{
			protected get { return isoGameData ?? gameStateService.GameData; }
			set { isoGameData = value; }
		}

		private void Start()
		{
			StartCoroutine(LoadRoutine());
		}

		private IEnumerator LoadRoutine()
		{
			islandModel.Mode = IslandModus.Normal;
			yield return LoadRequiredScenes();

			// The HUD needs the iso scene already loaded.
			var islandUIWoo = sceneManager.LoadSceneAndAwaitInitialization<IslandUIRoot>(true);
			yield return islandUIWoo;
			var islandUIRoot = islandUIWoo.ReturnValue;
			// The building and region popups wait hidden until a selection shows them.
			yield return sceneManager.LoadSceneAndAwaitInitialization<BuildingUpgradeRoot>(true);
			yield return sceneManager.LoadSceneAndAwaitInitialization<RegionUnlockRoot>(true);

			var loaderScene = sceneManager.Get<LoaderSceneUIRoot>();
			if (loaderScene != null)
			{
				loaderScene.Init(isoLoaderService, islandUIRoot.islandUiLoader);
			}

			while (!isoLoaderService.IsReady)
			{
				yield return null;
			}

			if (loaderScene != null)
			{
				loaderScene.CloseScreen();
			}

			islandUIRoot.triggerManager.Init();
			islandUIRoot.ActivateInteraction();
			onFinishedLoading.Dispatch();
		}
	}
}
