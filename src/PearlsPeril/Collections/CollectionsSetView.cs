/*
 * Fills the scrolling page for the model's current collection set with a character image, a
 * localized title and one pooled view per collection, then optionally scrolls to a chosen
 * collection. UpdateSet is the entry point. It consumes snapIndex, which a caller sets beforehand,
 * and resets it to zero so later updates do not scroll again. Every collection view receives the
 * shared collectionClaimedSignal, which is created in Awake and nulled in OnDestroy.
 */
using System.Collections;
using DG.Tweening;
using DG.Tweening.Core.Enums;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using PearlsPeril.Shared;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.Collections
{
    public class CollectionsSetView : ContextBehaviour
    {
        [Inject] public ILocalizationService localization;
        [Inject] public CollectionsController collectionsController;
        [Inject] public CollectionsModel collectionsModel;
        [SerializeField] private CollectionsGoPool collectionsGoPool;
        [SerializeField] private GameObject collectionPrefab;
        [SerializeField] private GameObject collectionsContent;

        [SerializeField] private TMP_Text headline;
        [SerializeField] private CollectionsCharacterView characterView;
        public PPSignal collectionClaimedSignal;
        public int snapIndex;
        CollectionSet currentSet;

        void Awake()
        {
            Context.Inject(this);
            collectionClaimedSignal = new PPSignal();
        }

        void OnDestroy()
        {
            collectionClaimedSignal = null;
        }

        public void UpdateSet()
        {
            currentSet = collectionsModel.CurrentSet;
            SetCollectionSetCharacter();
            SetCollectionSetTitle();
            SetCollections();
            // The argument is captured at the call, so resetting snapIndex on the next line does
            // not change the pending scroll.
            StartCoroutine(SnapRoutine(snapIndex));
            snapIndex = 0;
        }

        void SetCollectionSetTitle()
        {
            // For a set with id "forest" the key would be popup.collections.forest.title.
            var translationKey = $"popup.collections.{currentSet.id}.title";
            var text = localization.GetText(translationKey);
            headline.text = text;
        }

        void SetCollectionSetCharacter()
        {
            var sprite = collectionsController.GetSprite("character");
            characterView.SetCharacterImage(sprite);
        }

        void SetCollections()
        {
            var collectionIndex = 0;

            foreach (var collection in currentSet.collections)
            {
                SetCollection(collection, collectionIndex++);
            }
        }

        void SetCollection(Collection collection, int index)
        {
            var g = collectionsGoPool.GetFromPool("collection", index, collectionPrefab, collectionsContent);
            var view = g.GetComponent<CollectionView>();
            view.Init(collectionsGoPool, collection, index, collectionClaimedSignal);
        }

        IEnumerator SnapRoutine(int indexToSnap)
        {
            // Waits one frame before reading item positions, because the freshly filled content
            // may not have been laid out yet.
            yield return null;
            ScrollToCollection(indexToSnap);
        }

        void ScrollToCollection(int indexToScroll)
        {
            // Index 0 never scrolls, and the list stays where it is.
            if (indexToScroll == 0)
            {
                return;
            }

            var scrollRect = gameObject.GetComponent<ScrollRect>();
            // Views are found in child order, so the index must match the order SetCollection
            // filled them in and must be within range.
            var items = gameObject.GetComponentsInChildren<CollectionView>();
            var itemToGo = (RectTransform) items[indexToScroll].transform;
            var content = scrollRect.content;

            // The offset is the content position minus the item position, both in the scroll
            // rect's local space, minus half the item's height. For example, content at y 0 and an
            // item at y -600 with height 200 give y 500.
            var objectsOffset = (Vector2) scrollRect.transform.InverseTransformPoint(content.position) -
                                (Vector2) scrollRect.transform.InverseTransformPoint(itemToGo.position) -
                                new Vector2(0, itemToGo.rect.height / 2);

            // Animates the content's anchored position over 0.8 seconds instead of jumping.
            content.DOAnchorPos(objectsOffset, 0.8f);
        }
    }
}
