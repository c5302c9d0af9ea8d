/*
 * Ends whatever interaction the selected item is in. A preview is cancelled; a movement is
 * confirmed when the displayed grid position is placeable and cancelled otherwise; a plain
 * selection is deselected. Preview is checked first, so an item flagged for both preview and
 * movement takes the preview path. With no selection, nothing happens.
 */
using Alsanor.MinMVC;

namespace PearlsPeril.Island.IsoItems
{
  public class DeselectCurrentSelectedIsoItem
  {
    [Inject]
    public IContext context;
    [Inject]
    public IGridMapService gridMapService;
    [Inject]
    public IIslandModel islandModel;

    public void Execute ()
    {
      var selectedIsoItem = islandModel.SelectedIsoItem;
      if (selectedIsoItem == null)
      {
        return;
      }

      if (selectedIsoItem.IsInPreviewMode)
      {
        context.Get<CancelIsoItemPreview>().Execute();
      }
      else if (selectedIsoItem.IsInMovementMode)
      {
        if (CanBePlaced(selectedIsoItem))
        {
          context.Get<ConfirmIsoItemMovement>().Execute(selectedIsoItem);
        }
        else
        {
          context.Get<CancelIsoItemMovement>().Execute(selectedIsoItem);
        }
      }
      else
      {
        context.Get<DeselectIsoItem>().Execute();
      }
    }

    bool CanBePlaced (IsoItem isoItem)
    {
      return gridMapService.IsIsoItemPlaceableAtPosition(isoItem, isoItem.DisplayedGridPosition);
    }
  }
}
