/*
 * Scene root for the collections screen: it loads assets, picks a starting set and collection,
 * wires the child views together and re-renders them when something changes. Awake hides the UI,
 * and Start loads bundles, initializes items, closes the loader screen and snaps the browser to
 * the starting set. The UI appears after the first snap finishes. Claiming a collection, closing
 * the mastery popup, a browser snap and a controller refresh all route to UpdateView. UpdateView
 * rebuilds the set view and progress, then either shows the mastery popup or reloads the browser
 * if a new set was unlocked.
 */
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using DG.Tweening.Plugins.Options;
using PearlsPeril.Island;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Collections
{
    public class CollectionsUIRoot : ABaseSceneRoot
    {
        public CollectionsIntroductionView introductionView;
        public GameObject mainStarRequirement;
        [SerializeField] private Button backToIslandButton;
        [SerializeField] private CollectionsMasteryRewardView masteryRewardView;
        [SerializeField] private CollectionsSetView collectionsSetView;
        [SerializeField] private SetBrowserView browser;
        [SerializeField] private CollectionsMasteryRewardPopup masteryRewardPopup;
        [SerializeField] private GameObject blocker;
        [SerializeField] private CanvasGroup mainCanvasGroup;

        [Inject] public CollectionsController collectionsController;
        [Inject] public CollectionsModel collectionsModel;
        [Inject] public CollectionsItemController collectionsItemController;

        protected override void Awake()
        {
            // The blocker is switched off and the canvas alpha set to 0, so the half-built screen
            // stays invisible until the first snap.
            BlockInteraction(false);
            HideUi(true);
            base.Awake();
            // The popup starts hidden; Show activates it when a reward is pending.
            masteryRewardPopup.gameObject.SetActive(false);
        }

        IEnumerator Start()
        {
            // Start is a coroutine, so each load finishes before item initialization and the
            // sprite lookups that follow.
            yield return collectionsController.LoadUnlockedBundles();
            // The island's item sprites went with the island; the mastery reward shows one of them.
            yield return collectionsController.isoLoaderService.LoadBundlesForGameData(collectionsController.gameState.GameData);
            collectionsItemController.InitializeItems();

            var loaderSceneUiRoot = sceneManager.Get<LoaderSceneUIRoot>();
            // Uses Unity's object truth test, which is false when no loader root is returned or it
            // has been destroyed.
            if (loaderSceneUiRoot)
            {
                loaderSceneUiRoot.CloseScreen();
            }

            var initPosition = CalculateInitPosition();
            // The model's current set must be chosen before any view reads it.
            collectionsModel.SetCurrentSetId(initPosition.setIndex);

            masteryRewardView.UpdateMasteryReward();

            browser.UpdateBrowser();
            // Snap is deferred to the end of the frame, so the listeners added below in this frame
            // are in place when it finishes. The stored snapIndex is consumed by
            // CollectionsSetView.UpdateSet once that snap reaches UpdateView.
            browser.Snap(initPosition.setIndex);
            collectionsSetView.snapIndex = initPosition.collectionIndex;
            // One-time listener that reveals the UI after the first snap.
            browser.snapFinishedSignal.AddListenerOnce(i =>
            {
                HideUi(false);
            });

            backToIslandButton.onClick.AddListener(ReturnToIsland);
            collectionsSetView.collectionClaimedSignal.AddListener(UpdateView);
            masteryRewardPopup.closeSignal.AddListener(UpdateView);
            // The browser signal carries a set index, so this binds the int overload of
            // UpdateView.
            browser.snapFinishedSignal.AddListener(UpdateView);
            collectionsController.refreshSignal.AddListener(UpdateView);
        }

        protected override void OnDestroy()
        {
            backToIslandButton.onClick.RemoveListener(ReturnToIsland);
            // The null checks cover signals that other objects null in their own OnDestroy, since
            // Unity does not fix the destruction order between objects.
            if (collectionsSetView.collectionClaimedSignal != null)
            {
                collectionsSetView.collectionClaimedSignal.RemoveListener(UpdateView);
            }

            if (masteryRewardPopup.closeSignal != null)
            {
                masteryRewardPopup.closeSignal.RemoveListener(UpdateView);
            }

            if (browser.snapFinishedSignal != null)
            {
                browser.snapFinishedSignal.RemoveListener(UpdateView);
            }

            if (collectionsController.refreshSignal != null)
            {
                collectionsController.refreshSignal.RemoveListener(UpdateView);
            }

            base.OnDestroy();
        }

        void UpdateView()
        {
            collectionsItemController.InitializeItems();
            collectionsSetView.UpdateSet();
            browser.UpdateProgression();

            var reward = collectionsModel.GetNextMasteryReward(true);
            if (reward != null)
            {
                // A pending reward takes priority over a new set. If both apply, closing the popup
                // calls UpdateView again, which can then reach the new-set branch.
                masteryRewardPopup.Show();
            }
            else if (collectionsModel.IsNewSetUnlocked())
            {
                StartCoroutine(UpdateBrowser());
            }

            masteryRewardView.UpdateMasteryReward();
        }

        void UpdateView(int newSetIndex)
        {
            // The snapped set is made current before rebuilding, and new items are cleared only
            // after the rebuild.
            collectionsModel.SetCurrentSetId(newSetIndex);
            UpdateView();
            collectionsModel.ClearNewItems();
        }

        IEnumerator UpdateBrowser()
        {
            // Bundles for newly unlocked sets load before the browser rebuilds and asks for their
            // portraits.
            yield return collectionsController.LoadUnlockedBundles();
            browser.UpdateBrowser();
            browser.UpdateProgression();
        }

        CollectionPosition CalculateInitPosition()
        {
            // Priority is the first claimable collection, then the first position with new items,
            // then set 0, collection 0.
            var returnValue = new CollectionPosition {setIndex = 0, collectionIndex = 0};

            var claimableColletionPosition = collectionsModel.GetClaimableCollectionPositions();
            if (claimableColletionPosition.Count > 0)
            {
                returnValue = claimableColletionPosition[0];
            }
            else
            {
                var newItemPositions = collectionsModel.GetNewItemPositions();
                if (newItemPositions.Count > 0)
                {
                    returnValue = newItemPositions[0];
                }
            }

            return returnValue;
        }

        public void BlockInteraction(bool block)
        {
            blocker.SetActive(block);
        }

        void HideUi(bool hide)
        {
            mainCanvasGroup.alpha = hide ? 0 : 1;
        }

        protected override void OnEnable()
        {
            // The back-button listener exists only while the root is enabled.
            onBackButtonSignal.AddListener(ReturnToIsland);
            base.OnEnable();
        }

        protected override void OnDisable()
        {
            onBackButtonSignal.RemoveListener(ReturnToIsland);
            base.OnDisable();
        }

        void ReturnToIsland()
        {
            sceneManager.LoadScene<LoaderSceneUIRoot>(false);
            sceneManager.LoadScene<IslandRoot>(true);
        }
    }
}
