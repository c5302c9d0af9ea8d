/*
 * Runs the penalty countdown and the decay of missed taps for a hidden-object scene, driven by
 * UpdatePenaltyScreenTimers being called with each frame's delta time. A missed tap is recorded on
 * the scene model, which decides whether a five-second penalty starts. The remaining seconds are
 * published through updatePenaltyScreenSignal.
 */
using UnityEngine;
using PearlsPeril.HOScene;
using Alsanor.Signals;

namespace PearlsPeril.GameScenes
{
    /// <summary>
    /// Penalty screen controller.
    /// Keeps track of the remaining penalty time
    /// and whether the player triggered one or more
    /// missed hit events.
    /// </summary>
    public class PenaltyScreenController : MonoBehaviour
    {
        private const float ONE_SECOND = 1f;
        public const int PENALTY_SECONDS = 5;
        private const float DECREMENT_MISSED_TAP_INTERVAL = 2f; // every X seconds count off one missed hit

        private float penaltyScreenTimer;
        private int penaltySecondsRemaining;
        private float decrementMissedTapTimer;
        public readonly PPSignal<int> updatePenaltyScreenSignal = new PPSignal<int>();
        public bool HasRemainingPenalty { get { return penaltySecondsRemaining > 0; } }

        public void UpdatePenaltyScreenTimers(float deltaTime, HOSceneModel model)
        {
            // Subtracting the interval instead of zeroing keeps the leftover fraction, so 0.6 s
            // then 0.6 s fires once and carries 0.2 s. At most one tick fires per call.
            penaltyScreenTimer += deltaTime;
            if (penaltyScreenTimer >= ONE_SECOND)
            {
                penaltyScreenTimer -= ONE_SECOND;
                PenaltyScreenTimerFired();
            }

            decrementMissedTapTimer += deltaTime;
            if (decrementMissedTapTimer >= DECREMENT_MISSED_TAP_INTERVAL)
            {
                decrementMissedTapTimer -= DECREMENT_MISSED_TAP_INTERVAL;
                DecrementMissedTapTimerFired(model);
            }
        }

        public void RegisterMissedTap(HOSceneModel model)
        {
            bool shouldTriggerPenaltyScreen = false;
            model.RegisterMissedHit(out shouldTriggerPenaltyScreen);
            if (shouldTriggerPenaltyScreen) TriggerPenaltyScreen();
        }

        public void TriggerPenaltyScreen()
        {
            penaltySecondsRemaining = PENALTY_SECONDS;
            // Resetting the accumulator gives the first decrement a full second, so listeners see
            // 5 at once and 0 after five seconds.
            penaltyScreenTimer = 0;
            updatePenaltyScreenSignal.Dispatch(penaltySecondsRemaining);
        }

        private void PenaltyScreenTimerFired()
        {
            penaltySecondsRemaining--;
            // Ticks keep dispatching every second after the penalty ends, clamped at 0.
            if (penaltySecondsRemaining < 0) penaltySecondsRemaining = 0;
            updatePenaltyScreenSignal.Dispatch(penaltySecondsRemaining);
        }

        private void DecrementMissedTapTimerFired(HOSceneModel model)
        {
            model.DecrementMissedHitCounter();
        }
    }
}
