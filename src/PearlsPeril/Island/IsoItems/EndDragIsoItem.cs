/*
 * Finishes a drag of the selected item. Its tooltip is selected again, every info bubble except
 * the item's own is shown, and the view snaps to the item's displayed grid position. Placeability
 * at that position is then shown on both the view and the tooltip, and edge scrolling is turned
 * off. With no selection, nothing happens.
 */
using PearlsPeril.Island.Tooltip;
using Alsanor.MinMVC;

namespace PearlsPeril.Island.IsoItems
{
  public class EndDragIsoItem
  {
    [Inject]
    public IIsoItemTooltipService isoItemTooltipService;
    [Inject]
    public IGridMapService gridMapService;
    [Inject]
    public IPanelInfoBubbleService panelInfoBubbleService;
    [Inject]
    public IIslandModel islandModel;
    [Inject]
    public ICameraResolver cameraResolver;
    [Inject]
    public IIsoItemViewControllerService isoItemViewControllerService;

    public void Execute ()
    {
      var isoItem = islandModel.SelectedIsoItem;
      if (isoItem == null)
      {
        return;
      }

      isoItemTooltipService.Select(isoItem);
      panelInfoBubbleService.ShowAll();
      panelInfoBubbleService.HidePanel(isoItem);

      var isoItemViewController = isoItemViewControllerService.GetViewController(isoItem);
      var displayedPosition = isoItem.DisplayedGridPosition;
      isoItemViewController.SetPosition(displayedPosition);
      // This is the same check DeselectCurrentSelectedIsoItem uses to choose between confirming
      // and cancelling the move.
      var placeable = gridMapService.IsIsoItemPlaceableAtPosition(isoItem, displayedPosition);
      isoItemViewController.SetPlaceableIndication(placeable);
      isoItemTooltipService.SetPlaceable(placeable);

      cameraResolver.ToggleEdgeScroll(false);
    }
  }
}
