/*
 * Collects a building's contract: the manager and the backend record it as finished, the
 * contract's coins are credited, and RestartContract starts the next cycle. Coin effects then play
 * through the island iso scene's effects controller. The restart runs after the coins are credited
 * and clears the finished flag again while it registers a fresh timer.
 */
using PearlsPeril.Backend;
using PearlsPeril.GameState;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;

namespace PearlsPeril.Island.IsoItems
{
  public class CollectContract
  {
    [Inject]
    public IIsoBackendService backendService;
    [Inject]
    public IContext context;
    [Inject]
    public IIsoItemManager isoItemManager;
    [Inject]
    public IResourceManager resourceManager;
    [Inject]
    public ISceneManager sceneManager;

    public void Execute (IsoItem isoItem)
    {
      isoItemManager.FinishContract(isoItem);

      backendService.FinishContract(isoItem);

      resourceManager.AddResources(Resource.Coins(isoItem.Config.contract.coins));

      context.Get<RestartContract>().Execute(isoItem);

      PlayCoinEffect(isoItem);
    }

    void PlayCoinEffect (IsoItem isoItem)
    {
      var isoItemEffectsController = sceneManager.Get<IslandIsoRoot>().isoItemEffectsController;
      isoItemEffectsController.PlayCoinEffects(isoItem);
    }
  }
}
