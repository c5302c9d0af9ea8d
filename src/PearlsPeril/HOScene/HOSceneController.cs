/*
 * Runs a hidden-object scene on top of BaseHOSceneController. A tap is matched against the
 * currently findable items, or only against the clue item while the model requires one. Each find
 * updates the model's score, hides the item, spawns pickup and floating-score effects and raises
 * the score event. The game ends through gameOverSignal when a pickup effect finishes: for the
 * last item when no clue is required, or else for the clue. Most members need a model from
 * SetSceneModel; Update skips model work while it is null.
 */
using System;
using UnityEngine;

using PearlsPeril;
using PearlsPeril.Shared;
using Alsanor.Signals;
using Alsanor.Core.Utilities;

using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PearlsPeril.HOScene
{
    public class HOSceneController : BaseHOSceneController
    {
        // ----------------------------------------------------------------
        // Signals
        // ----------------------------------------------------------------

        public readonly PPSignal<HOSceneModel> gameOverSignal = new PPSignal<HOSceneModel>();
        /// <summary>
        /// Carries the clue item's name; FindClue dispatches it.
        /// </summary>
        public readonly PPSignal<string> findClueSignal = new PPSignal<string>();

        // ----------------------------------------------------------------
        // Events
        // ----------------------------------------------------------------

        public event Action<int, int> OnScoreChanged = delegate { };
        /// <summary>
        /// Every event starts with an empty delegate, so it can be raised without a null check.
        /// This one gets the bonus multiplier and fill value on each frame the model advances.
        /// </summary>
        public event Action<int, float> OnBonusBarStateChange = delegate { };
        public event Action<bool> OnFindableClueChanged = delegate { };
        public event Action OnFoundExtraReward = delegate { };

        // ----------------------------------------------------------------
        // Private fields
        // ----------------------------------------------------------------

        HOSceneModel model;
        /// <summary>
        /// True while AutoFinishRoutine runs; Update then stops advancing the model.
        /// </summary>
        bool autoFinishing;

        /// <summary>
        /// Set by HandleStartLookingForClue and cleared by HandleClueFound. While set,
        /// UpdateFindableItems reports the clue's visibility, and hint timers keep running after
        /// isRunning goes false.
        /// </summary>
        bool isLookingForClue;

        // ----------------------------------------------------------------
        // Abstract member implementations
        // ----------------------------------------------------------------

        protected override HOSceneModel GetSceneModel()
        {
            return this.model;
        }

        protected override IHOSceneUIRoot GetSceneUIRoot()
        {
            return this.sceneManager.Get<HOSceneUIRoot>();
        }

        // ----------------------------------------------------------------
        // Public members
        // ----------------------------------------------------------------

        public IEnumerable<AssetBundleHOItem> FindRewardItems(string[] itemsWithRewards)
        {
            // Returns findable items that have no extra rewards and whose name is not in the list.
            // The query is lazy, so it reads the model when it is enumerated.
            return this.model.allFindableItems.Where(f => !this.model.HasExtraRewards(f) && !itemsWithRewards.Contains(f.itemName));
        }

        public string SceneId
        {
            get {return this.sceneId;}
        }

        public void SetSceneModel(HOSceneModel model)
        {
            this.model = model;
        }

        // ----------------------------------------------------------------
        // Protected members
        // ----------------------------------------------------------------

        protected override void UpdateFindableItems()
        {
            if (isLookingForClue)
            {
                OnFindableClueChanged(IsItemInViewport(this.model.clueItem));
            }
            else
            {
                base.UpdateFindableItems();
            }
        }

        protected override void OnSceneTapped(float x, float y)
        {
            // Only the clue is hit-tested here, so a tap on an ordinary item falls through to the
            // missed-tap handler.
            if (model.hasToFindClue)
            {
                AssetBundleHOItem item = HOItemFromCollectionAt(model.clueItem.YieldOnItem(), x, y);
                if (item == model.clueItem)
                {
                    HandleClueFound();
                    return;
                }
            }
            else
            {
                AssetBundleHOItem item = HOItemFromCollectionAt(this.model.GetCurrentlyFindableItems(), x, y);
                if (item != null)
                {
                    HandleItemFound(item);
                    return;
                }
            }
            HandleMissedTap(new Vector3(x, y, -10));
        }

        protected override void HandleItemFound(AssetBundleHOItem item)
        {
            HintController.ResetHintArrow();
            // Taken before FindItem so the score event and the floating score can show the gain.
            var prevScore = this.model.score;
            HOSceneModel.FindItemResult result = this.model.FindItem(item);
            item.gameObject.SetActive(false);

            foundItemSignal.Dispatch(item);

            OnScoreChanged(model.score, prevScore);
            UpdateFindableItems();

            if (result == HOSceneModel.FindItemResult.FoundExtraReward)
            {
                OnFoundExtraReward();
            }

            audioController.PlaySFX(string.Format(SFX_CHAIN_PATTERN, this.model.bonusMultiplier), false, 1, 1);

            // Goes false once no findable items remain, which stops Update from advancing the
            // model.
            isRunning = this.model.allFindableItems.IsNullOrEmptyCollection() == false;

            Action itemSpawnFinishedHandler = null;

            // GameOver is deferred until the pickup effect finishes. When a clue is required, the
            // game ends after the clue's pickup instead.
            if (!isRunning && !model.hasToFindClue)
                itemSpawnFinishedHandler = GameOver;

            GameObject itemFoundEffect = SpawnItemPickupAt(item.itemSprite.transform, item.itemSprite.sprite, GetCameraLayer(), itemSpawnFinishedHandler);
            // The floating score is given the pickup's sorting layer.
            int itemFoundEffectSortingLayerId = itemFoundEffect.GetComponent<SpriteRenderer>().sortingLayerID;

            SpawnFloatingScoreAt(item.itemSprite, GetCameraLayer(), itemFoundEffectSortingLayerId, prevScore, model.score);

            // Checked after FindItem, so it reflects the model after this find.
            if (model.hasToFindClue) {
              FindClue();
            }
        }

        void FindClue() {
          if (zoomBehaviour != null) {
            zoomBehaviour.ZoomOut();
          }
          findClueSignal.Dispatch(model.clueItem.itemName);
          // Cleared again by OnFindClueMessagePanelClosed.
          hintsService.EnableInactivityTimer(true);
        }

        void GameOver()
        {
            gameOverSignal.Dispatch(model);
            HintController.OnGameOver();
        }

        public void HandleClueFound() {
          audioController.PlaySFX("ho_clue_found.mp3", true, 1, 1);
          // foundClueItem is read only after model.FindClue.
          this.model.FindClue();
          this.model.foundClueItem.gameObject.SetActive(false);
          SpawnItemPickupAt(model.foundClueItem.itemSprite.transform, model.foundClueItem.itemSprite.sprite, GetCameraLayer(), GameOver);
          isLookingForClue = false;
        }

        public void HandleStartLookingForClue() {
          isLookingForClue = true;
        }

        void Update()
        {
            var deltaTime = Time.deltaTime;

            if (isPaused == false)
            {
                // Hint timers advance whenever the scene is unpaused and either running or looking
                // for the clue.
                if (isRunning || isLookingForClue)
                {
                    HintController.UpdateHintTimers(deltaTime);
                }
            }

            if (model == null || !isRunning || isPaused || autoFinishing)
            {
                // When a clue is required, penalty timers still advance even while paused, stopped
                // or auto-finishing.
                if (model != null && model.hasToFindClue) {
                  PenaltyController.UpdatePenaltyScreenTimers(deltaTime, model);
                }
                return;
            }

            PenaltyController.UpdatePenaltyScreenTimers(deltaTime, model);
            this.model.UpdateModel(deltaTime);
            OnBonusBarStateChange(model.bonusMultiplier, model.GetBonusMultiplierFillValue());
        }

        public void AutoFinish()
        {
            this.StartCoroutine(AutoFinishRoutine());
        }

        IEnumerator AutoFinishRoutine()
        {
            this.autoFinishing = true;
            var items = this.model.GetCurrentlyFindableItems();
            // The list is fetched again after each find, one item every 0.25 s, until none are
            // left. The last find can trigger GameOver through its pickup effect.
            while (items.Count > 0)
            {
                HandleItemFound(items[0]);
                yield return new WaitForSeconds(0.25f);
                items = this.model.GetCurrentlyFindableItems();
            }
            this.autoFinishing = false;
        }

        public void OnFindClueMessagePanelClosed() {
          hintsService.EnableInactivityTimer(false);
        }

        public override void Pause()
        {
            base.Pause();
            // Also holds the automated hint timer, which the base pause does not handle here.
            hintsService.AutomatedHintTimer.Pause();
        }

        public override void Resume()
        {
            base.Resume();
            hintsService.AutomatedHintTimer.Resume();
        }

    }
}
