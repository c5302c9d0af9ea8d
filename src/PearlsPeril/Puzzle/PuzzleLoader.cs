/*
 * Builds bundle paths for journal and daily puzzles, downloads a puzzle bundle and loads its scene
 * additively, and chooses which daily variation to use. Each public load method starts a routine
 * through the injected wooroutine runner. The latest load request is kept so that Unload can
 * release it.
 */
using System.Collections;
using System.IO;
using System.Linq;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.SceneManagement;
using Alsanor.Coroutines;
using Alsanor.Downloads;
using Alsanor.Lambda.Control.Concurrent;
using Alsanor.MinMVC;

namespace PearlsPeril.Puzzle
{
    public class PuzzleLoader
    {
        private const string JOURNAL_PUZZLE_NAME_PATTERN = "{0}_puzzle_journal";
        private const string JOURNAL_PUZZLE_PATH = "puzzle_journal/{0}_puzzle_journal.{1}";
        /// <summary>
        /// Index 0 is not used; callers pass the scene id twice, and it fills index 1.
        /// </summary>
        private const string DAILY_PUZZLE_NAME_PATTERN = "{1}-puzzle_daily_{2}_{3}";
        private const string DAILY_PUZZLE_PATH = "puzzle_daily/{0}/{1}-puzzle_daily_{2}_{3}.{4}";

        #region Dependencies

        [Inject] public PPDownloadService ppDownloadService;
        [Inject] public IWooroutineRunner wooroutineRunner;
        [Inject] public IRandom random;
        [Inject] public ILog log;

        #endregion

        private LoadRequest loadRequest;
        
        public static string JournalPuzzleSceneName(string sceneId) => string.Format(JOURNAL_PUZZLE_NAME_PATTERN, sceneId);
        public static string JournalPuzzlePath(string sceneId) => string.Format(JOURNAL_PUZZLE_PATH, sceneId, PPAdapters.Device.Resolution);
        public static string DailyPuzzleSceneName(string sceneId, int numberOfPieces, int variation) => string.Format(DAILY_PUZZLE_NAME_PATTERN, sceneId, sceneId, numberOfPieces, variation);
        /// <summary>
        /// DailyPuzzlePath("s1", 100, 2) gives
        /// "puzzle_daily/s1/s1-puzzle_daily_100_2.&lt;resolution&gt;", and the matching scene name
        /// is "s1-puzzle_daily_100_2".
        /// </summary>
        public static string DailyPuzzlePath(string sceneId, int numberOfPieces, int variation) => string.Format(DAILY_PUZZLE_PATH, sceneId, sceneId, numberOfPieces, variation, PPAdapters.Device.Resolution);


        public Wooroutine<AssetBundle> LoadDailyPuzzle(string sceneId, int numberOfPieces, int variation)
        {
            return wooroutineRunner.StartWooroutine<AssetBundle>(
                LoadPuzzleRoutine(DailyPuzzlePath(sceneId, numberOfPieces, variation)));
        }
        
        public Wooroutine<AssetBundle> LoadJournalPuzzle(string sceneId)
        {
            return wooroutineRunner.StartWooroutine<AssetBundle>(LoadPuzzleRoutine(JournalPuzzlePath(sceneId)));
        }

        public Wooroutine<int> DetermineVariation(string sceneId, int variations)
        {
            return wooroutineRunner.StartWooroutine<int>(DetermineVariationRoutine(sceneId, variations));
        }

        /// <summary>
        /// Picks the first variation, counting from 1, whose bundle is already cached for the piece
        /// count from PuzzleRoot.GetNumberOfPieces. With 3 variations and only number 2 cached, it
        /// yields 2. When none is cached, it uses random.Next(1, variations + 1).
        /// </summary>
        private IEnumerator DetermineVariationRoutine(string sceneId, int variations)
        {
            var variation = 1;
            while (variation <= variations)
            {
                var cached = ppDownloadService.GetDownloadStatus(DailyPuzzlePath(sceneId, PuzzleRoot.GetNumberOfPieces(), variation), false);
                yield return cached;
                if (cached.ReturnValue.isCached)
                    break;

                variation++;
            }

            if (variation > variations)
                variation = random.Next(1, variations + 1);
            
            yield return variation;

        }
        
        private IEnumerator LoadPuzzleRoutine(string puzzlePath)
        {
            // This field holds only the latest request.
            loadRequest = ppDownloadService.LoadAssets(puzzlePath.YieldOnItem(), true, false, AssetVersionMode.UseServerVersionPrimarily);
            yield return loadRequest;
            
            if (loadRequest.IsFailed)
            {
                // Logs every failure's URL and message before passing on the first failure.
                log.Warn("Load request failures", loadRequest.Failures.Select(f => f.loadFromUrl + ": " + f.wooroutine.Exception.Message));
                var failedLoad = loadRequest.Failures.First();
                yield return failedLoad.wooroutine.DispatchExceptionAndYieldForever(ex => Async.DispatchException(ex));
            }

            // The file name without its extension matches the scene name patterns above.
            var sceneName = Path.GetFileNameWithoutExtension(puzzlePath);
            yield return SceneManager.LoadSceneAsync(sceneName, LoadSceneMode.Additive);
        }

        /// <summary>
        /// Releases the latest request with Unload(true) and clears the field, so a second call
        /// does nothing.
        /// </summary>
        public void Unload()
        {
            if (loadRequest != null)
            {
                loadRequest.Unload(true);
                loadRequest = null;
            }
        }
    }
}
