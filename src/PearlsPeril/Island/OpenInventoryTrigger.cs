/*
 * Opens the inventory on the tab the session requests; the trigger is pending while that request
 * is not None. OpenInventory resets the request to None once the scene is ready, and the callback
 * here dispatches completion at that point.
 */
using PearlsPeril.Shared;
using Alsanor.MinMVC;
using Alsanor.TriggerManager;

namespace PearlsPeril.Island
{
  public class OpenInventoryTrigger : ATrigger
  {
    [Inject] public SessionService sessionService;

    [Inject] public IContext context;

    bool isPending;

    public override bool IsPending
    {
      get { return sessionService.openInventoryWithCategory != InventoryTabType.None; }
    }

    public override void Trigger ()
    {
      OpenInventory();
    }

    void OpenInventory ()
    {
      context.Get<OpenInventory>().Execute(sessionService.openInventoryWithCategory, OnInventoryDidOpen());
    }

    System.Action<IslandInventoryRoot> OnInventoryDidOpen ()
    {
      return (root) =>
      {
        CompletedSignal.Dispatch();
      };
    }
  }

}
