/*
 * Base for island scene roots: it loads the island UI scene first, then the isometric root scene,
 * and hands that root the IsoGameData once its scene has initialized. IsoGameData must therefore
 * be set before LoadRequiredScenes runs.
 */
using System.Collections;
using PearlsPeril.GameState;
using Alsanor.Coroutines;

namespace PearlsPeril.Island
{
	public abstract class AIslandRoot : ABaseSceneRoot
	{
		protected IslandIsoRoot islandIsoRoot;
		public abstract IsoGameData IsoGameData { protected get; set; }

		protected virtual IEnumerator LoadRequiredScenes()
		{
			yield return sceneManager.LoadSceneAndAwaitInitialization<IslandIsoUIRoot>();
			Wooroutine<IslandIsoRoot> loadingRootWoo = sceneManager.LoadSceneAndAwaitInitialization<IslandIsoRoot>();
			loadingRootWoo.OnComplete += wooroutine => {
				islandIsoRoot = loadingRootWoo.ReturnValue;
				islandIsoRoot.SetupIsoGameData(IsoGameData);
			};
			yield return loadingRootWoo;
		}
	}
}
