/*
 * Generic scroll list that shows one item view per model, cloning the first child view when more
 * are needed. Awake collects every child view of type T, inactive ones included, and hides them.
 * Show hides them all, grows the list to the model count, fills and activates the first views in
 * order, forwards each view's click to productClickedSignal and scrolls back to the start.
 */
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Shop
{
    [RequireComponent(typeof(ScrollRect))]
    public class AShopContentView<T, D> : ContextBehaviour
        where T : AShopItemView<D>
        where D : AShopItemViewModel
    {
        private List<T> views;
        public readonly Alsanor.Signals.PPSignal<string> productClickedSignal = new Alsanor.Signals.PPSignal<string>();

        private void Awake ()
        {
            Context.Inject (this);
            views = GetComponentsInChildren<T> (true).ToList ();
            HideViews ();
        }

        public void Show (IEnumerable<D> models)
        {
            HideViews ();

            // The models are turned into a list once, so the sequence is enumerated only once;
            // despite its name, the variable holds the list.
            var modelsCount = models.ToList ();

            var count = modelsCount.Count;

            // Create as many copies of the template as necessary to show all products
            var viewToClone = views [0];
            // At least one child view must exist, because views[0] is the template. For example, 5
            // models and 3 views add two clones; the list never shrinks, so surplus views simply
            // stay hidden.
            while (count > views.Count) {
                var newView = Instantiate (viewToClone);
                newView.transform.SetParent (viewToClone.transform.parent, false);
                newView.transform.SetAsLastSibling ();
                views.Add (newView);
            }

            for (int i = 0; i < count; i++) {
                viewToClone = views [i];
                viewToClone.gameObject.SetActive (true);
                viewToClone.Show (modelsCount [i], i);
                // Removing before adding keeps repeated Show calls from attaching the same
                // forwarder to a view again.
                viewToClone.clickedSignal.RemoveListener (productClickedSignal.Dispatch);
                viewToClone.clickedSignal.AddListener (productClickedSignal.Dispatch);
            }

            // Resets the content's horizontal position so a reshown list starts at its beginning.
            GetComponent<ScrollRect> ().content.SetAnchoredX (0f);
        }

        private void HideViews ()
        {
            foreach (var view in views) {
                view.gameObject.SetActive (false);
            }
        }
    }
}
