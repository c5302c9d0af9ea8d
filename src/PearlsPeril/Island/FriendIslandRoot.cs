using System.Collections;
using PearlsPeril.GameState;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.Island
{
	/// <summary>
	/// A friend's island, built from the friend's data that FriendsService hands over, with the
	/// friend island HUD.
	/// </summary>
	public class FriendIslandRoot : AIslandRoot
	{
		[Inject] public IIslandModel islandModel;
		[Inject] public IIsoLoaderService isoLoaderService;

		/// <summary>
		/// Dispatched once the friend's island is built.
		/// </summary>
		public readonly AwaitSignal onFinishedLoading = new AwaitSignal();

		public override IsoGameData IsoGameData { protected get; set; }

		private void Start()
		{
			StartCoroutine(LoadRoutine());
		}

		private IEnumerator LoadRoutine()
		{
			islandModel.Mode = IslandModus.Friend;
			yield return LoadRequiredScenes();

			// The HUD sets its particle targets on the iso scene, so it comes after it.
			yield return sceneManager.LoadSceneAndAwaitInitialization<FriendIslandUIRoot>(true);

			while (!isoLoaderService.IsReady)
			{
				yield return null;
			}

			onFinishedLoading.Dispatch();
		}
	}
}
