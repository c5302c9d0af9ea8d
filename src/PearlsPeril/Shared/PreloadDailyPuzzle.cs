/*
 * Preloads daily puzzle assets once per session, and only after chapter 2 is unlocked. It takes
 * the saved daily puzzle scene, or the first puzzle scene derived from the furthest scene with
 * progress when none is saved, plus the scene after it. A coroutine determines each scene's puzzle
 * variation and then queues that puzzle's path. Execute(string) bypasses the session check and
 * preloads a single scene.
 */
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using PearlsPeril.Bootstrap;
using PearlsPeril.Config;
using PearlsPeril.DailyPuzzle;
using PearlsPeril.GameStateServices;
using PearlsPeril.Puzzle;

namespace PearlsPeril.Shared
{
    public class PreloadDailyPuzzle
    {
        private const string PRELOAD_CHECK_KEY = "PRELOAD_DAILY_PUZZLE";

        [Inject] public IAssetsPreloader assetsPreloader;
        [Inject] public IConfigService configService;
        [Inject] public IGameStateService gameStateService;
        [Inject] public ISceneService sceneService;
        [Inject] public ISessionService sessionService;
        [Inject] public IWooroutineRunner wooroutineRunner;
        [Inject] public PuzzleLoader puzzleLoader;

        public void Execute()
        {
            if (sessionService.HasSessionFlag(PRELOAD_CHECK_KEY))
            {
                return;
            }
            sessionService.SetSessionFlag(PRELOAD_CHECK_KEY);

            if (sceneService.LastUnlockedChapterNumber >= 2)
            {
                var activeSceneId = gameStateService.GameData.daily_puzzle.scene_id ??
                                     DailyPuzzleModel.GetFirstPuzzleScene(sceneService.FurthestSceneWithProgress);
                var nextSceneId = DailyPuzzleModel.NextPuzzleScene(activeSceneId);

                wooroutineRunner.StartCoroutine(TryLoadDailyPuzzleRoutine(activeSceneId, nextSceneId));
            }
        }

        public void Execute(string sceneId)
        {
            wooroutineRunner.StartCoroutine(TryLoadDailyPuzzleRoutine(sceneId));
        }

        private System.Collections.IEnumerator TryLoadDailyPuzzleRoutine(params string[] sceneIds)
        {
            foreach (var sceneId in sceneIds)
            {
                var variation = puzzleLoader.DetermineVariation(sceneId, PuzzleRoot.GetVariationsCount(configService));
                // ReturnValue is read only after the yielded routine completes, so the queued path
                // uses the resolved variation.
                yield return variation;
                assetsPreloader.QueueLoad(PuzzleLoader.DailyPuzzlePath(sceneId,
                    PuzzleRoot.GetNumberOfPieces(), variation.ReturnValue));
            }

            // Starts processing once, after every scene in the list has been queued.
            assetsPreloader.StartQueueProcessor();
        }
    }
}
