/*
 * Runs one timed tournament hidden-object round on top of the shared scene controller.
 * SetSceneModel must supply the model first. ResetHiddenObjects then loads the timer from the
 * model's tournament duration. While running, Update counts the timer down and emits timer ticks,
 * hint and penalty updates, and bonus-bar state. Taps route to HandleItemFound or HandleMissedTap.
 * The round ends with gameOverSignal: true when every item is found, false when time runs out.
 */
using System;
using PearlsPeril.Config;
using PearlsPeril.HOScene;
using Alsanor.Core.Utilities;
using Alsanor.Signals;
using PearlsPeril.Tournament.Config;
using UnityEngine;

namespace PearlsPeril.Tournament.Game
{
    public class TournamentHOSceneController : BaseHOSceneController
    {
        /// <summary>
        /// The bool is true when all items were found and false when the timer expired.
        /// </summary>
        public readonly PPSignal<TournamentHOSceneModel, bool> gameOverSignal = new PPSignal<TournamentHOSceneModel, bool>();
        public readonly PPSignal<int> timerTickSignal = new PPSignal<int>();


        private float gameTimer;
        private TournamentHOSceneModel model;

        /// <summary>
        /// Starting both events with empty lambdas lets them be invoked without a null check.
        /// OnScoreChanged passes the new score first and the old score second.
        /// </summary>
        public event Action<int, int> OnScoreChanged = (a, b) => { };
        public event Action<int, float> OnBonusBarStateChange = (a, b) => { };

        protected override HOSceneModel GetSceneModel()
        {
            return model;
        }

        protected override IHOSceneUIRoot GetSceneUIRoot()
        {
            return sceneManager.Get<TournamentHOSceneUIRoot>();
        }

        public float PercentageOfFoundItems()
        {
            // Fraction of items already found, e.g. 20 items in total with 5 still findable gives
            // (20-5)/20 = 0.75.
            return (float) (model.AllItemsToBeFoundAmount - model.allFindableItems.Count) / model.AllItemsToBeFoundAmount;
        }

        public void SetSceneModel(TournamentHOSceneModel model)
        {
            this.model = model;
        }

        public override void ResetHiddenObjects()
        {
            // Reads model, so SetSceneModel must have been called before this.
            gameTimer = model.tournamentDuration;
            base.ResetHiddenObjects();
        }

        protected override void OnSceneTapped(float x, float y)
        {
            if (!isRunning) return;

            var item = HOItemFromCollectionAt(model.GetCurrentlyFindableItems(), x, y);
            if (item != null)
            {
                HandleItemFound(item);
            }
            else
            {
                HandleMissedTap(new Vector3(x, y, -10));
            }
        }

        protected override void HandleItemFound(AssetBundleHOItem item)
        {
            HintController.ResetHintArrow();
            // The score is captured before FindItem so listeners and the floating score can show
            // the change.
            var oldScore = model.score;
            model.FindItem(item);
            item.gameObject.SetActive(false);

            foundItemSignal.Dispatch(item);
            OnScoreChanged(model.score, oldScore);

            model.RemoveItemFromCurrentFindableList(item);
            UpdateFindableItems();

			audioController.PlaySFX(string.Format(SFX_CHAIN_PATTERN, model.bonusMultiplier));

            var allItemsFound = model.allFindableItems.IsNullOrEmptyCollection();
            // The pickup and floating score below still spawn after this game-over dispatch.
            if (allItemsFound)
            {
                isRunning = false;
                gameOverSignal.Dispatch(model, true);
            }

            var pickup = SpawnItemPickupAt(item.itemSprite.transform, item.itemSprite.sprite, GetCameraLayer());
            var sortingLayerId = pickup.GetComponent<SpriteRenderer>().sortingLayerID;
            SpawnFloatingScoreAt(item.itemSprite, GetCameraLayer(), sortingLayerId, oldScore, model.score);
        }

        void Update()
        {
            if (!isRunning || model == null) return;
            // The expiry check comes before the decrement, so game over fires on the frame after
            // the timer first drops to zero or below.
            if (gameTimer <= 0)
            {
                isRunning = false;
                
                model.RegisterTimeIsUp();
                
                gameOverSignal.Dispatch(model, false);
                return;
            }

            var delta = Time.deltaTime;
            gameTimer -= delta;
            // The cast truncates toward zero, e.g. 12.7 ticks as 12 and -0.02 ticks as 0.
            timerTickSignal.Dispatch((int)(gameTimer));
		    HintController.UpdateHintTimers(delta);
		    PenaltyController.UpdatePenaltyScreenTimers(delta, model);
            model.UpdateModel(delta);
            OnBonusBarStateChange(model.bonusMultiplier, model.GetBonusMultiplierFillValue());
        }
    }
}
