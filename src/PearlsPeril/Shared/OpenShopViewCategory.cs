/*
 * Opens the island shop, waits for its initialization, then shows the given category, which may be
 * null when none was passed.
 */
namespace PearlsPeril.Shared
{
	using Alsanor.UnityFramework;
	using Alsanor.Coroutines;
	using PearlsPeril.Island;
	
	public class OpenShopViewCategory : MissionTaskCommand
	{
		private readonly string category;
		public OpenShopViewCategory(string category = null)
		{
			this.category = category;
		}

		public override void Execute()
		{
			sceneManager
				.LoadSceneAndAwaitInitialization<IslandShopRoot>(true).
				OnComplete += (Wooroutine<IslandShopRoot> rootWoo) => rootWoo.ReturnValue.Show(category);
		}
	}
}
