/*
 * Opens the island shop when the session asks for it; the trigger is pending while
 * openShopWithCategory is non-null. It signals completion once the shop scene is loaded,
 * initialized and shown.
 */
using PearlsPeril.Shared;
using Alsanor.Coroutines;
using Alsanor.TriggerManager;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
  public class IsoShopPopupTrigger : ATrigger
  {
    [Inject]
    public SessionService sessionService;

    public override bool IsFinal {    	get { return true; } }

    public override void Trigger ()
    {
      ShowShop();
    }

    public override bool IsPending
    {
      get { return sessionService.openShopWithCategory != null; }
    }

    void ShowShop ()
    {
      // The value "any" becomes null here, so Show receives null instead of that category name.
      if (sessionService.openShopWithCategory == "any")
      {
        sessionService.openShopWithCategory = null;
      }

      sceneManager.LoadSceneAndAwaitInitialization<IslandShopRoot>(true)
                        .OnComplete += (Wooroutine<IslandShopRoot> root) =>
      {
        root.ReturnValue.Show(sessionService.openShopWithCategory);
        CompletedSignal.Dispatch();
      };
    }
  }
}
