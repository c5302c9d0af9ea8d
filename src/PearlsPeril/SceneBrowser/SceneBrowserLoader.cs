/*
 * Loads the scene browser's sprites from one asset bundle per chapter. Bundle loads are cached per
 * chapter and shared by the chapter loader and the single-thumbnail loader. Whole-chapter results
 * are cached as running or finished wooroutines, so repeated calls reuse work. Unload releases
 * every bundle request and stops and forgets the chapter routines.
 */
namespace PearlsPeril.SceneBrowser {
    using System.Collections;
    using System.Collections.Generic;
    using Shared;
    using UnityEngine;
    using Alsanor.Coroutines;
    using Alsanor.Downloads;
    using Alsanor.MinMVC;

    public class SceneBrowserLoader {
        private readonly Dictionary<int, LoadRequest> requestsCache = new Dictionary<int, LoadRequest>();
        private readonly Dictionary<int, Wooroutine<SceneBrowserChapterAssets>> assetsCache = new Dictionary<int, Wooroutine<SceneBrowserChapterAssets>>();

        [Inject]
        public PPDownloadService ppDownloadService;

        [Inject]
        public IWooroutineRunner wooroutineRunner;

        public const string THUMBNAIL_NAME_PATTERN = "{0}.jpg";
        public const string CLUE_NAME_PATTERN = "{0}clue_{1}.png";

        public Wooroutine<SceneBrowserChapterAssets> LoadChapter(int chapterNumber) {
            // A cached routine is reused unless it was canceled, so callers asking for the same
            // chapter share one load.
            if (!assetsCache.ContainsKey(chapterNumber) || assetsCache[chapterNumber].Canceled) {
                assetsCache[chapterNumber] = wooroutineRunner.StartWooroutine<SceneBrowserChapterAssets>(LoadChapterRoutine(chapterNumber));
            }

            return assetsCache[chapterNumber];
        }

        private IEnumerator LoadChapterRoutine(int chapterNumber) {
            string relativePath = GetBundleRelativePath(chapterNumber);
            LoadRequest loadRequest = GetOrCreateLoadRequest(chapterNumber, relativePath);

            // Only waits while the bundle is still loading; a finished cached request is used at
            // once.
            if (!loadRequest.IsFinished) { yield return loadRequest; }

            AssetBundle bundle = loadRequest.GetAssetBundle(relativePath);
            var sceneAssets = new SceneBrowserChapterAssets.SceneAssets[6];

            for (int sceneNumber = 1; sceneNumber <= 6; sceneNumber++) {
                var clues = new List<Sprite>();

                string sceneId = SceneService.GetSceneId(chapterNumber, sceneNumber);
                // Adventure scenes have two clues, other scenes three; all clues are loaded before
                // the thumbnail.
                int clueAmount = SceneService.IsAdventureScene(sceneNumber) ? 2 : 3;
                for (int clueNumber = 1; clueNumber <= clueAmount; clueNumber++) {
                    // For clue 2 the asset name is the scene id followed by clue_2.png.
                    AssetBundleRequest clue = bundle.LoadAssetAsync<Sprite>(string.Format(CLUE_NAME_PATTERN, sceneId, clueNumber));
                    yield return clue;
                    // A missing or non-sprite asset adds null, which the scene card shows as the
                    // placeholder clue.
                    clues.Add(clue.asset as Sprite);
                }

                AssetBundleRequest thumbnail = bundle.LoadAssetAsync<Sprite>(string.Format(THUMBNAIL_NAME_PATTERN, sceneId));
                yield return thumbnail;
                sceneAssets[sceneNumber-1] = new SceneBrowserChapterAssets.SceneAssets(thumbnail.asset as Sprite, clues.ToArray());
            }

            // Yielded last as the assembled result of the routine.
            yield return new SceneBrowserChapterAssets(sceneAssets);
        }

        private LoadRequest GetOrCreateLoadRequest(int chapterNumber, string relativePath) {
            LoadRequest request = requestsCache.GetValueOrDefault(chapterNumber);
            // A request is recreated only when absent or unloaded, so one download serves both
            // chapter and thumbnail loads.
            if (request == null || request.IsUnloaded) {
                request = ppDownloadService.LoadAssets(relativePath.YieldOnItem(), true, false, AssetVersionMode.UseServerVersionPrimarily);
                requestsCache[chapterNumber] = request;
            }

            return request;
        }

        public Wooroutine<Sprite> LoadSceneThumbnail(string sceneId) {
            // Each call starts its own routine; only the bundle request underneath is shared.
            return wooroutineRunner.StartWooroutine<Sprite>(LoadSceneThumbnailRoutine(sceneId));
        }

        private IEnumerator LoadSceneThumbnailRoutine(string sceneId) {
            int chapterNumber = SceneService.GetChapterNumber(sceneId);
            string relativePath = GetBundleRelativePath(chapterNumber);
            LoadRequest loadRequest = GetOrCreateLoadRequest(chapterNumber, relativePath);

            if (!loadRequest.IsFinished) { yield return loadRequest; }

            AssetBundle bundle = loadRequest.GetAssetBundle(relativePath);
            AssetBundleRequest thumbnail = bundle.LoadAssetAsync<Sprite>(string.Format(THUMBNAIL_NAME_PATTERN, sceneId));
            yield return thumbnail;
            yield return thumbnail.asset as Sprite;
        }

        public static string GetBundleRelativePath(int chapterNumber) {
            // Pads to two digits: chapter 3 gives chapters/03/sbrowser/sbrowser_03 plus the device
            // resolution suffix.
            string chapter = chapterNumber.ToString("D2");
            return $"chapters/{chapter}/sbrowser/sbrowser_{chapter}.{PPAdapters.Device.Resolution}";
        }

        public void Unload() {
            foreach (LoadRequest request in requestsCache.Values) {
                request.Unload(true);
            }

            requestsCache.Clear();

            // Chapter routines are stopped and dropped, so the next LoadChapter starts a fresh
            // load; thumbnail routines are not tracked here.
            foreach (Wooroutine<SceneBrowserChapterAssets> routine in assetsCache.Values) {
                routine.Stop();
            }

            assetsCache.Clear();
        }
    }
}
