/*
 * A trigger that shows the time-limited offer only when one exists, it hasn't been seen, the store
 * is set up, and, for a welcome offer, the island has been seen. Showing the offer loads the sales
 * UI scene and waits for it to close. It then notifies the island UI and also waits out a
 * purchase-success scene if one is loaded or loading.
 */
using System.Collections;
using PearlsPeril.Island;
using PearlsPeril.Shared;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.TriggerManager;

namespace PearlsPeril.Shop
{
  public class TLOTrigger : ATrigger
  {
    [Inject]
    public SalesManager salesManager;
    
    [Inject]
    public SessionService sessionService;
    
    [Inject]
    public IIAPModel iapModel;
    
    public override void Trigger()
    {
      StartCoroutine(ShowTLO());
    }

    public override bool IsPending
    {
      get
      {
        return salesManager.TimeLimitedOffer != null &&
               salesManager.HasSeenTLO(salesManager.TimeLimitedOffer) == false &&
               iapModel.IsSetup &&
               (!iapModel.IsWelcomeOffer(salesManager.TimeLimitedOffer.id) || sessionService.islandSeen);
      }
    }

    IEnumerator ShowTLO()
    {
      Wooroutine<SalesUIRoot> root = sceneManager.LoadScene<SalesUIRoot>();
      yield return root;
      yield return root.ReturnValue.onDestroyedSignal.Await();
      sceneManager.Get<IslandUIRoot>().islandUIView.HandleSalesPopupClosed();
      if (sceneManager.IsLoadedOrCurrentlyLoading<TLOPurchaseSuccessUIRoot>())
      {
        var purchaseRoot = sceneManager.Await<TLOPurchaseSuccessUIRoot>();
        yield return purchaseRoot;
        yield return purchaseRoot.ReturnValue.onDestroyedSignal.Await();
      }
      // Dispatched only after every awaited scene is destroyed, so the trigger system waits for
      // the whole popup chain.
      CompletedSignal.Dispatch();
    }
  }
}
