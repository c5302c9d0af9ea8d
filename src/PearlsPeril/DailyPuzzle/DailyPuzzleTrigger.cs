/*
 * Shows the daily puzzle popup through a trigger. It is pending only when the popup has not been
 * seen this session, this is not the first session, and today's puzzle can be played. The routine
 * loads and initializes the popup scene, shows it and waits for it to close. If a puzzle scene is
 * then loaded or loading, the routine also waits for that puzzle to be destroyed and for the popup
 * to close again before it reports completion.
 */
using PearlsPeril.DailyPuzzle;
using PearlsPeril.GameStateServices;
using PearlsPeril.Puzzle;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;
using Alsanor.TriggerManager;
using System.Collections;

namespace PearlsPeril.DailyPuzzle
{
    public class DailyPuzzleTrigger : ATrigger
    {
        [Inject]
        public SessionService sessionService;
        [Inject]
        public IGameStateService gameDataService;

        public override void Trigger()
        {
            StartCoroutine(ShowDailyPuzzleRoutine());
        }

        public override bool IsPending
        {
            get {
                return !sessionService.dailyPuzzlePopupSeen && !sessionService.IsFirstSession 
                                              && DailyPuzzleModel.ActiveDayPlayable(gameDataService.GameData.daily_puzzle);
            }
        }

        private IEnumerator ShowDailyPuzzleRoutine()
        {
            Wooroutine<DailyPuzzlePopupRoot> dailyPuzzlePopup = sceneManager.LoadSceneAndAwaitInitialization<DailyPuzzlePopupRoot>(true, true);
            yield return dailyPuzzlePopup;

            dailyPuzzlePopup.ReturnValue.Show();
            // Wait for user to finish the popup
            yield return AwaitSignal.WaitFor(dailyPuzzlePopup.ReturnValue.onDisabledSignal);

            // Wait for puzzle to finishes if we are loading a puzzle
            if (sceneManager.IsLoadedOrCurrentlyLoading<PuzzleRoot>())
            {
                var puzzleRoot = sceneManager.Await<PuzzleRoot>();
                yield return puzzleRoot;

                yield return puzzleRoot.ReturnValue.onDestroyedSignal.Await();

                yield return AwaitSignal.WaitFor(dailyPuzzlePopup.ReturnValue.onDisabledSignal);
            }

            // Dispatched only after every wait above, so anything waiting on this trigger does not
            // resume while the popup, or a puzzle opened from it, is still open.
            CompletedSignal.Dispatch();

        }
    }
}
