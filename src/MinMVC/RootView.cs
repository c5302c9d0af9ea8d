/*
 * Base for views that act as a mediation root: child MediatedViews below it invoke its Mediate
 * action with themselves when they start.
 */
using System;
using UnityEngine;

namespace MinMVC
{

  /// <summary>
  /// Mediate starts unset and must be assigned before the children run Start, since MediatedView
  /// calls it without a null check.
  /// </summary>
  public abstract class RootView: MediatedView, IRootView
  {

    // -------------------------------------------------
    // const , static only
    // -------------------------------------------------

    // -------------------------------------------------
    // public, protected, internal fields
    // -------------------------------------------------
    public Action<IMediatedView> Mediate { get; set; }

    // -------------------------------------------------
    // private fields
    // -------------------------------------------------

    // -------------------------------------------------
    // constructor & destructor
    // -------------------------------------------------
    protected RootView() : base() { }

    // -------------------------------------------------
    // private only, protected only, internal only, public only methods
    // -------------------------------------------------
  }

}
