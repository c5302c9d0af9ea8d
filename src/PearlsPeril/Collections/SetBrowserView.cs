/*
 * Builds the horizontal row of set tabs and snaps between them. UpdateBrowser walks every set in
 * the model, takes a pooled tab and shows it as locked. For unlocked sets it then adds the
 * portrait and progress, and the first time a tab is seen unlocked it gets a SnapItem, a name and
 * a click handler that snaps to it. UpdateProgression later refreshes only the fills and relies on
 * itemViewList from the last UpdateBrowser. snapFinishedSignal is the snapper's own signal, so
 * subscribers hear every snap, whether from code or clicks.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.Collections
{
    public class SetBrowserView : ContextBehaviour
    {
        [SerializeField] private CollectionsGoPool collectionsGoPool;
        [SerializeField] private GameObject setBrowserItemPrefab;
        [SerializeField] private GameObject setBrowserContent;
        [SerializeField] private HorizontalScrollRectSnap browserSnapper;
        [Inject] public CollectionsModel collectionsModel;
        [Inject] public CollectionsController collectionsController;
        public PPSignal<int> snapFinishedSignal;
        readonly List<SetBrowserItemView> itemViewList = new List<SetBrowserItemView>();

        void Awake()
        {
            Context.Inject(this);
            // Aliases the snapper's signal in Awake, which runs before the root's Start subscribes
            // to it.
            snapFinishedSignal = browserSnapper.SnapFinishedSignal;
        }

        public void UpdateBrowser()
        {
            // Cleared and refilled in set order, so entry i matches set i in UpdateProgression.
            itemViewList.Clear();
            var count = collectionsModel.GetSetCount();

            for (var index = 0; index < count; index++)
            {
                var set = collectionsModel.GetCollectionSetAt(index);
                var g = collectionsGoPool.GetFromPool("browserItems", index, setBrowserItemPrefab, setBrowserContent);
                var addListener = false;
                var view = g.GetComponent<SetBrowserItemView>();
                // Every tab is reset to locked first, because a pooled object may still carry
                // state from an earlier pass.
                view.SetLocked(true);
                if (collectionsModel.SetIsUnlocked(set))
                {
                    var char_sprite = collectionsController.GetSprite("portrait", set.id);
                    view.SetCharacterImage(char_sprite);
                    view.SetLocked(false);

                    var progression = collectionsModel.GetSetProgression(set);
                    view.SetProgression(progression);

                    // A SnapItem marks a tab as already wired, so repeated UpdateBrowser calls add
                    // only one click listener per tab.
                    if (g.GetComponent<SnapItem>() == null)
                    {
                        g.AddComponent<SnapItem>();
                        g.name = $"button_{index}";
                        var button = g.GetComponent<Button>();
                        // A for loop shares its variable across iterations, so without this copy
                        // every handler would see the final index.
                        var indexCopy = index;
                        button.onClick.AddListener(() => { HandleBrowserTabClick(indexCopy); });
                        addListener = true;
                    }
                }

                itemViewList.Add(view);

                // The last tab hides its spacer.
                if (index == count - 1)
                {
                    view.spacer.SetActive(false);
                }

                // The snapper is re-initialized once for each newly wired tab.
                if (addListener)
                {
                    browserSnapper.Init(false);
                }
            }
        }

        public void UpdateProgression()
        {
            var count = collectionsModel.GetSetCount();
            for (var index = 0; index < count; index++)
            {
                var set = collectionsModel.GetCollectionSetAt(index);
                // Throws if the model now reports more sets than the last UpdateBrowser stored.
                var view = itemViewList[index].GetComponent<SetBrowserItemView>();

                if (collectionsModel.SetIsUnlocked(set))
                {
                    var progression = collectionsModel.GetSetProgression(set);
                    view.SetProgression(progression);
                }
            }
        }
        public void Snap(int index)
        {
            StartCoroutine(InitSnap(index));
        }

        IEnumerator InitSnap(int index)
        {
            yield return new WaitForEndOfFrame();
            browserSnapper.Init(false);
            browserSnapper.Snap(index, true);
        }

        void HandleBrowserTabClick(int index)
        {
            browserSnapper.Snap(index, true);
        }
    }
}
