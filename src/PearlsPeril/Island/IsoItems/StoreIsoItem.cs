/*
 * Moves the selected item back into the inventory. The item is deselected, added to the inventory,
 * shown with a store animation and a sound, then destroyed on the island. An item that is null or
 * is not the current selection is ignored.
 */
using PearlsPeril.GameState;
using Shared.Audio;
using UnityEngine;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;

namespace PearlsPeril.Island.IsoItems
{
  public class StoreIsoItem
  {
    [Inject]
    public IGridService gridService;
    [Inject]
    public IContext context;
    [Inject]
    public IIsoItemManager isoItemManager;
    [Inject]
    public IIsoItemViewControllerService isoItemViewControllerService;
    [Inject]
    public IIslandModel islandModel;
    [Inject]
    public AudioController audioController;


    public void Execute (IsoItem isoItem)
    {
      if (isoItem == null || islandModel.SelectedIsoItem != isoItem)
      {
        return;
      }

      context.Get<DeselectIsoItem>().Execute();
      isoItemManager.AddToInventory(isoItem);
      PlayIsoItemStoreAnimation(isoItem);
      audioController.PlaySFX("iso_build_construct.mp3", volume: 1f);
      context.Get<DestroyIsoItem>().Execute(isoItem);
    }

    void PlayIsoItemStoreAnimation (IsoItem isoItem)
    {
      // The animation position comes from the displayed grid cell through the grid service, not
      // from the view controller that DestroyIsoItem removes afterwards.
      Vector3 boardPosition = gridService.GridToWorldPosition(isoItem.DisplayedGridPosition.x, isoItem.DisplayedGridPosition.y);
      isoItemViewControllerService.PlayIsoItemStoreAnimation(boardPosition);
    }
  }
}
