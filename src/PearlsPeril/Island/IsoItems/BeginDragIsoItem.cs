/*
 * Prepares the selected item for a drag: an item outside preview mode enters movement mode, all
 * info bubbles and the item's tooltip are hidden, and edge scrolling is turned on. With no
 * selection, nothing happens.
 */
using PearlsPeril.Island.Tooltip;
using Alsanor.MinMVC;

namespace PearlsPeril.Island.IsoItems
{
  public class BeginDragIsoItem
  {
    [Inject]
    public IIsoItemTooltipService isoItemTooltipService;
    [Inject]
    public IPanelInfoBubbleService panelInfoBubbleService;
    [Inject]
    public IIslandModel islandModel;
    [Inject]
    public ICameraResolver cameraResolver;

    public void Execute ()
    {
      var isoItem = islandModel.SelectedIsoItem;
      if (isoItem == null)
      {
        return;
      }

      if (!isoItem.IsInPreviewMode)
      {
        isoItem.IsInMovementMode = true;
      }

      panelInfoBubbleService.HideAll();
      isoItemTooltipService.Deselect(isoItem);
      cameraResolver.ToggleEdgeScroll(true);
    }
  }
}
