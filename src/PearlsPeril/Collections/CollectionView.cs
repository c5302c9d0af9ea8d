/*
 * Fills one panel of a collections list from a collection record. Init stores the shared object
 * pool, the collection, the panel's index and a claim signal, then sets the title, reward icon and
 * amount, pooled item views, star progress, claim button and reward rays. The reward display reads
 * only the first entry of the collection's rewards, treating it as either a shared resource or an
 * iso item. Claiming calls the controller first, then plays a stamp animation that dispatches the
 * claim signal once it flips back to neutral.
 */
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Island;
using PearlsPeril.Localization;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Alsanor.Signals;
using ContextBehaviour = PearlsPeril.Shared.ContextBehaviour;

namespace PearlsPeril.Collections
{
    public class CollectionView : ContextBehaviour
    {
        [Inject]
        public CollectionsController collectionsController;

        [Inject]
        public CollectionsModel collectionsModel;

        [Inject]
        public IIsoLoaderService isoLoaderService;

        [Inject]
        public ILocalizationService localization;

        [SerializeField]
        private GameObject collectionItemPrefab;

        [SerializeField]
        private Image greenBackground;

        public GameObject itemContainer;
        public TMP_Text title;
        public StarProgressionView starProgression;
        public ResourceRewardView resourceRewardView;
        public IsoItemRewardView isoItemRewardView;
        public RewardAmountView rewardAmountView;
        public Button claimButton;
        public Image rewardRays;

        private CollectionsGoPool collectionsGoPool;
        private Collection collection;
        private PPSignal claimedSignal;
        private int itemIndex = 0;
        private CollectionsClaimAnimationController animationController;
        /// <summary>
        /// Three full stars; star progress matching this exactly counts as mastered and shows the
        /// green background.
        /// </summary>
        private readonly List<float> masteredCollectionTemplate = new List<float>(){1,1,1};

        private void Awake()
        {
            Context.Inject(this);
        }

        private void Start()
        {
            animationController = GetComponent<CollectionsClaimAnimationController>();
        }

        /// <summary>
        /// Relies on the injected services set in Awake. Both reward setters write to
        /// rewardAmountView, but only the one matching the first reward entry acts.
        /// </summary>
        public void Init(CollectionsGoPool collectionsGoPool, Collection collection, int index, PPSignal claimedSignal)
        {
            this.collectionsGoPool = collectionsGoPool;
            this.collection = collection;
            this.claimedSignal = claimedSignal;
            itemIndex = index;
            
            SetTitle();
            SetResourceReward();
            AddItems();
            SetIsoItemReward();
            SetCompletionProgress();
            SetClaimButton();
            SetRewardRays();
        }

        private void SetTitle()
        {
            var key = "popup.collections." + collection.id;
            var displayName = localization.GetText(key);
            title.text = displayName;
        }

        private void SetResourceReward()
        {
            // Only the first reward entry is read, because the loop breaks after it. An iso_item
            // entry is left to SetIsoItemReward. With no rewards, nothing is set.
            foreach (var pair in collection.rewards)
            {
                string assetName = pair.Key;
                if (assetName != "iso_item")
                {
                    string resourceId = "SHARED-" + assetName;
                    int amount = pair.Value;
                    resourceRewardView.SetIcon(resourceId);
                    rewardAmountView.SetAmount("+ " + amount);
                }
                break;
            }
        }

        private void SetIsoItemReward()
        {
            foreach (var pair in collection.rewards)
            {
                string assetName = pair.Key;

                if (assetName == "iso_item")
                {
                    // For iso_item the value is an item id rather than a count, so the amount
                    // shown is a fixed "1".
                    var itemId = pair.Value;
                    SetIsoItem(itemId);
                    rewardAmountView.SetAmount("1");
                }
                break;
            }
        }
        
        private void SetIsoItem(int itemId)
        {
            var ifId = itemId.ToString();
            SpritePair itemIcon = isoLoaderService.GetSpritePair(ifId, 0);
            
            isoItemRewardView.SetIcon(itemIcon);
        }

        private void AddItems()
        {
            var items = collection.collection_items;
            // Turns the panel index into a base pool slot, so each panel takes its own run of
            // slots. For example, panel 2 with 4 items uses slots 8 to 11.
            itemIndex *= items.Count;
            
            foreach (var item in items)
            {
                var collectionItem = collectionsGoPool.GetFromPool("items", itemIndex, collectionItemPrefab, itemContainer);
                var view = collectionItem.GetComponent<CollectionItemView>();
                view.Setup(item, collection.id);
                itemIndex++;
            }
        }

        private void SetCompletionProgress()
        {
            var progression = new List<float>();
            var completions = collectionsModel.GetCompletions(collection.id);

            // Fills one star per completion, capped at three. For example, 2 completions give
            // [1,1,0], and any count of 3 or more gives [1,1,1].
            for (var i = 0; i < 3; i++)
            {
                var progress = i < completions ? 1f : 0f;
                progression.Add(progress);
            }

            var isMastered = progression.SequenceEqual(masteredCollectionTemplate);
            greenBackground.gameObject.SetActive(isMastered);
            starProgression.SetStars(progression);
        }

        private void SetClaimButton()
        {
            var isClaimable = collectionsModel.IsCollectionClaimable(collection);
            claimButton.gameObject.SetActive(isClaimable);
            if (!isClaimable) return;

            // Removing before adding keeps a view that is initialised again from stacking
            // duplicate click handlers.
            claimButton.onClick.RemoveListener(ClaimCollection);
            claimButton.onClick.AddListener(ClaimCollection);
        }

        private void SetRewardRays()
        {
            var isClaimable = collectionsModel.IsCollectionClaimable(collection);
            rewardRays.gameObject.SetActive(isClaimable);
        }

        private void ClaimCollection()
        {
            // Dropping the listener first stops a second click from claiming again while the
            // animation plays.
            claimButton.onClick.RemoveListener(ClaimCollection);
            collectionsController.ClaimCollectionReward(collection.id);
            
            RunClaimAnimation();
        }

        private void RunClaimAnimation()
        {
            animationController.flippedToNeutral.AddListenerOnce(claimedSignal.Dispatch);
            // Completions are read after the claim. Clamping to 1..3 and subtracting 1 gives a
            // stamp index of 0..2, so 0 completions map to 0 and 5 map to 2.
            var stampIndex = Mathf.Clamp(collectionsModel.GetCompletions(collection.id), 1, 3) - 1;
            // True while completions are at most 3; higher counts pass false to the animation.
            var isCompletion = (collectionsModel.GetCompletions(collection.id) <= 3);
            StartCoroutine(animationController.StartClaimAnimation(stampIndex, isCompletion));
        }
    }
}
