/*
 * Mediator for root views that, while registered, gives the view a delegate into the injected
 * IMediators. The view can then pass views on for mediation, and unregistering takes the delegate
 * away again.
 */
using MinMVC;
using UnityEngine;

namespace MinMVC
{
  public class RootMediator<T> : Mediator<T> where T : class, IRootView
  {

    // -------------------------------------------------
    // const , static only
    // -------------------------------------------------

    // -------------------------------------------------
    // public, protected, internal fields
    // -------------------------------------------------
    [Inject]
    public IMediators mediators;

    // -------------------------------------------------
    // private fields
    // -------------------------------------------------

    // -------------------------------------------------
    // constructor & destructor
    // -------------------------------------------------


    // -------------------------------------------------
    // private only, protected only, internal only, public only methods
    // -------------------------------------------------
    protected override void Register()
    {
      // Binds the generic Mediate for IMediatedView to the view's Mediate member, so mediators
      // must already be injected when Register runs.
      mediated.Mediate = mediators.Mediate<IMediatedView>;
    }

    protected override void Unregister()
    {
      // Nulling the delegate cuts the view off from the registry once it is unregistered.
      mediated.Mediate = null;
    }
  }

}
