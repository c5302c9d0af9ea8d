/*
 * Opens the daily puzzle screen with fresh progress data. Show first refreshes the model from
 * saved game data and the furthest scene with progress. It then loads the puzzle scene and
 * displays the active day. It finishes only when the puzzle root is destroyed, so a caller that
 * yields on it waits until the screen closes.
 */
using PearlsPeril.GameStateServices;
using PearlsPeril.Shared;
using PearlsPeril.Puzzle;
using System.Collections;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.UnityFramework;

namespace PearlsPeril.DailyPuzzle
{
    public class DailyPuzzleController : IDailyPuzzleController
    {
        [Inject]
        public IDailyPuzzleModel dailyPuzzleModel;
        [Inject]
        public ISceneManager sceneManager;
        [Inject]
        public IGameStateService gameStateService;
        [Inject]
        public ISceneService sceneService;

        public void UpdateModel()
        {
            dailyPuzzleModel.Update(gameStateService.GameData.daily_puzzle, sceneService.FurthestSceneWithProgress);
        }

        public IEnumerator Show()
        {
            UpdateModel();
            Wooroutine<PuzzleRoot> routine = sceneManager.LoadSceneAndAwaitInitialization<PuzzleRoot>();
            yield return routine;
            PuzzleRoot puzzleRoot = routine.ReturnValue;
            puzzleRoot.DisplayDailyPuzzle(dailyPuzzleModel.ActiveDay());
            yield return puzzleRoot.onDestroyedSignal.Await();

        }
    }
}
