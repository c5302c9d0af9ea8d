/*
 * Base MonoBehaviour for views that hand themselves to the nearest enclosing root view for
 * mediation when Unity calls Start, and that tell listeners through OnRemove when they are
 * destroyed. Remove destroys the GameObject, and Unity's later OnDestroy call raises the event.
 */
using UnityEngine;
using System;

namespace MinMVC
{
    public abstract class MediatedView: MonoBehaviour, IMediatedView
    {

        // -------------------------------------------------
        // const , static only
        // -------------------------------------------------

        // -------------------------------------------------
        // public, protected, internal fields
        // -------------------------------------------------

        // -------------------------------------------------
        // private fields
        // -------------------------------------------------

        // -------------------------------------------------
        // constructor & destructor
        // -------------------------------------------------
        protected MediatedView(){}
       

        // -------------------------------------------------
        // private only, protected only, internal only, public only methods
        // -------------------------------------------------
        private Action m_OnRemove;

        public event Action OnRemove
        {
            add { m_OnRemove += value; }
            remove { m_OnRemove -= value;}
        }

        /// <summary>
        /// Subclasses that override Start must call the base method, or the view is never mediated.
        /// </summary>
        protected virtual void Start() {
            MediateView ();
        }

        protected virtual void OnDestroy() {
            if (m_OnRemove != null) {
                m_OnRemove ();
            }
        }

        public virtual void OnMediation (){}

        /// <summary>
        /// When there is no GameObject, OnDestroy is called directly so that OnRemove still fires.
        /// </summary>
        public virtual void Remove() {
            if (this.gameObject != null) {
                Destroy (this.gameObject);
            } else {
                OnDestroy ();
            }
        }

        /// <summary>
        /// The search starts at the parent, so a view that is itself a root view is handed to an
        /// outer root rather than to itself. A view with no parent, or with no root above it, is
        /// not mediated.
        /// </summary>
        protected void MediateView() {
            Transform parent = transform.parent;
            if (parent) {
                IRootView rootView = parent.GetComponentInParent<IRootView> ();
                if (rootView != null) {
                    rootView.Mediate (this);
                }
            }
        }

    }
}
