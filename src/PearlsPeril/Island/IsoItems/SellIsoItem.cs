/*
 * Sells an item. Coin effects play while the item still exists, the manager deletes it and the
 * sale is tracked by config id. The current selection is then cleared and the item's runtime
 * pieces are destroyed. DeselectIsoItem acts on the model's selected item, whichever item that is.
 */
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;

namespace PearlsPeril.Island.IsoItems
{
  public class SellIsoItem
  {
    [Inject]
    public IContext context;
    [Inject]
    public IIsoItemManager isoItemManager;
    [Inject]
    public ISceneManager sceneManager;
    [Inject]
    public TrackingService trackingService;

    public void Execute (IsoItem isoItem)
    {
      var isoItemEffectsController = sceneManager.Get<IslandIsoRoot>().isoItemEffectsController;

      isoItemEffectsController.PlayCoinEffects(isoItem);
      isoItemManager.Delete(isoItem);
      trackingService.TrackSellIsoItem(isoItem.Config.id);
      context.Get<DeselectIsoItem>().Execute();
      context.Get<DestroyIsoItem>().Execute(isoItem);
    }
  }
}
