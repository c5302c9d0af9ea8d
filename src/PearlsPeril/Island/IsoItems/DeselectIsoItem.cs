/*
 * Deselects the item held in the island model and restores its normal look. Connectable items get
 * their sprite refreshed, and the view drops its selected state and takes the grid's sorting
 * order. The tooltip is dismissed, the info bubble is shown opaque and interactive, and
 * connectable neighbours are updated. The model is cleared before any of these steps, so each step
 * sees no selection.
 */
using PearlsPeril.Island.IsoItems;
using PearlsPeril.Island.Tooltip;
using Alsanor.MinMVC;

namespace PearlsPeril.Island.IsoItems
{
  public class DeselectIsoItem
  {
    [Inject]
    public IGridService gridService;
    [Inject]
    public IContext context;
    [Inject]
    public IIsoItemSpriteRegistry isoItemSpriteRegistry;
    [Inject]
    public IIsoItemTooltipService isoItemTooltipService;
    [Inject]
    public IIsoItemViewControllerService isoItemViewControllerService;
    [Inject]
    public IPanelInfoBubbleService panelInfoBubbleService;
    [Inject]
    public IIslandModel islandModel;

    public void Execute ()
    {
      var isoItem = islandModel.SelectedIsoItem;
      if (isoItem == null)
      {
        return;
      }

      islandModel.SelectedIsoItem = null;

      var isoItemViewController = isoItemViewControllerService.GetViewController(isoItem);

      UpdateConnectable(isoItem, isoItemViewController);
      UpdateViewFor(isoItem, isoItemViewController);
      HideToolTipFor(isoItem);
      ShowPanelInfoBubbleFor(isoItem);
      UpdateConnectableNeighbours(isoItem);
    }

    void HideToolTipFor (IsoItem isoItem)
    {
      isoItemTooltipService.Deselect(isoItem);
    }

    void ShowPanelInfoBubbleFor (IsoItem isoItem)
    {
      // Opacity 1 and interactivity are set before the panel is shown, so it appears fully visible
      // and clickable.
      panelInfoBubbleService.SetTransparency(1.0f);
      panelInfoBubbleService.SetInteractive(true);
      panelInfoBubbleService.ShowPanel(isoItem);
    }

    void UpdateConnectableNeighbours (IsoItem isoItem)
    {
      // Only connectable items update their neighbours; other items skip this step, just as they
      // skip the sprite refresh.
      if (isoItem.IsConnectable)
      {
        context.Get<UpdateConnectableNeighbours>().Execute(isoItem);
      }
    }

    void UpdateConnectable (IsoItem isoItem, IsoItemViewController isoItemViewController)
    {
      if (isoItem.IsConnectable)
      {
        isoItemViewController.SetSprite(isoItemSpriteRegistry.GetSpriteData(isoItem));
      }
    }

    void UpdateViewFor (IsoItem isoItem, IsoItemViewController isoItemViewController)
    {
      var sortingOrder = gridService.GetSortingOrderForIsoItem(isoItem);
      isoItemViewController.Deselect();
      isoItemViewController.SetSortingOrder(sortingOrder);
    }
  }
}
