/*
 * Removes an item's runtime presence: its upgrade and contract timers, its view controller, its
 * grid map entry and its info bubble panel. It does not change the selection or the manager, so
 * SellIsoItem and StoreIsoItem deselect and update the manager before calling it.
 */
using PearlsPeril.Island.Tooltip;
using Alsanor.MinMVC;

namespace PearlsPeril.Island.IsoItems
{
  public class DestroyIsoItem
  {
    [Inject]
    public IIsoItemContractTimerService contractTimerService;
    [Inject]
    public IGridMapService gridMapService;
    [Inject]
    public IIsoItemViewControllerService isoItemViewControllerService;
    [Inject]
    public IPanelInfoBubbleService panelInfoBubbleService;
    [Inject]
    public IIsoItemUpgradeTimerService upgradeTimerService;

    public void Execute (IsoItem isoItem)
    {
      upgradeTimerService.Remove(isoItem);
      contractTimerService.Remove(isoItem);
      isoItemViewControllerService.RemoveViewController(isoItem);
      gridMapService.RemoveItem(isoItem);
      panelInfoBubbleService.RemovePanel(isoItem);
    }
  }
}
