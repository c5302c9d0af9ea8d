/*
 * Runs the rating prompt as a trigger. It first lets the service handle a postponed review;
 * otherwise it loads the rating UI scene and waits until that scene's root is disabled before
 * signalling completion.
 */
namespace PearlsPeril.RatingFilter {
    using System.Collections;
    using Environment;
    using GameState;
    using GameStateServices;
    using Shared;
    using Alsanor.Coroutines;
    using Alsanor.MinMVC;
    using Alsanor.Signals;
    using Alsanor.TriggerManager;
    using Alsanor.UnityFramework;

    public class RatingFilterTrigger : ATrigger {
        #region Fields
        [Inject]
        public IRatingFilterService ratingFilterService;
        [Inject]
        public IGameStateService gameDataService;
        
        [Inject]
        public IPPTime ppTime;
        #endregion

        #region ATrigger overrides
        public override void Trigger() {

            bool shouldRequestReview = ratingFilterService.HandlePostponedRating();
            if (shouldRequestReview) {
                CompletedSignal.Dispatch();
                return;
            }

            StartCoroutine(ShowRatingFilterRoutine());
        }

        public override bool IsPending {
            get {
                // The service check is evaluated first, so its own side effects run even when the
                // later checks fail. A crash recorded 30 hours ago passes the 24-hour check; one
                // from 10 hours ago does not.
                var diff = ppTime.UtcNow - PlayerPrefsService.LastManagedCrash;
                return ratingFilterService.IsPending && !gameDataService.GameData.HasResetProgression && diff.TotalHours > 24;
            }
        }
        #endregion

        #region Coroutines
        
        IEnumerator ShowRatingFilterRoutine() {
            Wooroutine<RatingUIRoot> rootWoo = sceneManager.LoadScene<RatingUIRoot>(true, null, true);
            yield return rootWoo;

            RatingUIRoot root = rootWoo.ReturnValue;
            yield return root.onDisabledSignal.Await();

            CompletedSignal.Dispatch();
        }
        #endregion
    }
}
