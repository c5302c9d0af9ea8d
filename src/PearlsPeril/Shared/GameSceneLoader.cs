/*
 * Downloads and opens a game scene. It builds asset paths from the scene id, fetches them through
 * the download service and reads the scene's localization. For adventure scenes it also resolves
 * the cliffhanger video URL and text, then loads the Unity scene additively. LoadScene wraps
 * LoadSceneRoutine in a Wooroutine whose last yielded value is the GameSceneLoaderResult. The
 * static path helpers feed both GetRelativePaths and the lookups after loading, so each lookup
 * uses the same string that was requested. loadRequest holds the request of the most recent call.
 */
namespace PearlsPeril.Shared
{
    using global::PearlsPeril.Environment;
    using global::PearlsPeril.Localization;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using UnityEngine;
    using UnityEngine.SceneManagement;
    using Alsanor.Coroutines;
    using Alsanor.Downloads;
    using Alsanor.Lambda.Control.Concurrent;
    using Alsanor.MinMVC;
    using Alsanor.Services.ErrorAnalytics;

    public class GameSceneLoaderResult
    {
        public GameSceneLocalization localization;
        public string cliffhangerVideoLoadFromUrl;
        public string cliffhangerText;
    }

    public class GameSceneLoader
    {
        [Inject] public PPDownloadService ppDownloadService;
        [Inject] public ILocalizationService localization;
        [Inject] public IWooroutineRunner wooroutineRunner;

        public LoadRequest loadRequest;

        public static string SceneBundle(string sceneId)
        {
            // Resolution is sd or hd depending on screen width, so the same scene maps to a
            // different bundle per device, ending in .sd or .hd.
            return string.Format("chapters/{0}/scenes/{1}.{2}", SceneService.GetChapterString(sceneId), sceneId, PPAdapters.Device.Resolution);
        }

        public static string SceneLocalization(string sceneId)
        {
            return string.Format("chapters/{0}/scenes/{1}.localization", SceneService.GetChapterString(sceneId), sceneId);
        }

        public static string CliffhangerVideo(string sceneId)
        {
            return string.Format("chapters/{0}/scenes/{1}_cliffhanger.mp4", SceneService.GetChapterString(sceneId), sceneId);
        }

        public static bool ShouldDownloadCliffhanger(DownloadStatus cliffhangerDownloadStatus)
        {
            // Downloads only when the video is not cached and the build is not WebGL; otherwise
            // the routine takes the URL from the status's loadFromUrl.
            return !cliffhangerDownloadStatus.isCached && !EnvironmentConfig.IsRunningWebGL();
        }

        public static string CliffhangerText(string sceneId)
        {
            return string.Format("chapters/{0}/scenes/{1}_cliffhanger_texts.json", SceneService.GetChapterString(sceneId), sceneId);
        }

        public Wooroutine<GameSceneLoaderResult> LoadScene(string sceneId, bool isAdventureScene, Action<LoadProgress> progressUpdate)
        {
            return wooroutineRunner.StartWooroutine<GameSceneLoaderResult>(LoadSceneRoutine(sceneId, isAdventureScene, progressUpdate));
        }

        private IEnumerator LoadSceneRoutine(string sceneId, bool isAdventureScene, Action<LoadProgress> progressUpdate)
        {
            var downloadCliffhanger = false;
            DownloadStatus cliffhangerDownloadStatus = null;
            // The cliffhanger status is checked before the load request is built because it
            // decides whether the video joins the download list.
            if (isAdventureScene)
            {
                var cliffhangerPath = CliffhangerVideo(sceneId);
                var statusRoutine = ppDownloadService.GetDownloadStatus(cliffhangerPath, false);
                yield return statusRoutine;
                cliffhangerDownloadStatus = statusRoutine.ReturnValue;
                downloadCliffhanger = ShouldDownloadCliffhanger(cliffhangerDownloadStatus);
            }
            
            loadRequest = ppDownloadService.LoadAssets(
                GetRelativePaths(sceneId, isAdventureScene, downloadCliffhanger), 
                versionMode: AssetVersionMode.UseServerVersionPrimarily);
            
            // The progress handler is attached before waiting and removed afterwards, so the
            // caller gets updates only while this request downloads.
            loadRequest.LoadProgressUpdate += progressUpdate;

            yield return loadRequest;

            if(loadRequest.IsFailed)
            {
                // Only the first entry in Failures is dispatched.
                yield return loadRequest.Failures.First().wooroutine.DispatchExceptionAndYieldForever(
                    (ex) => Async.DispatchException(ex));
            }
            
            loadRequest.LoadProgressUpdate -= progressUpdate;

            var gameSceneLoadedResult = new GameSceneLoaderResult();

            var locaAssetBundle = loadRequest.GetAssetBundle(SceneLocalization(sceneId));

            var isoCode = localization.Language.ToTwoLetterIsoCode();
            
            gameSceneLoadedResult.localization = GameSceneLocalization.CreateWithAssetBundle(locaAssetBundle, sceneId, isoCode);
            // Unloading with true also drops the bundle's loaded assets; this comes after the JSON
            // has been parsed into dictionaries, which do not depend on the bundle.
            locaAssetBundle.Unload(true);

            if (isAdventureScene)
            {
                if (downloadCliffhanger)
                {
                    gameSceneLoadedResult.cliffhangerVideoLoadFromUrl = loadRequest.GetUrlToLoadFrom(CliffhangerVideo(sceneId));
                }
                else
                {
                    // When the video was not part of this request (it is cached, or the build is
                    // WebGL), the status read at the start supplies the URL.
                    gameSceneLoadedResult.cliffhangerVideoLoadFromUrl = cliffhangerDownloadStatus.loadFromUrl;
                }

                gameSceneLoadedResult.cliffhangerText = loadRequest.GetString(CliffhangerText(sceneId));
            }
            
            // The Unity scene loads only after its bundle has finished downloading, and the
            // request is released only after the scene has loaded.
            yield return SceneManager.LoadSceneAsync(sceneId, LoadSceneMode.Additive);
            
            loadRequest.Unload(false);
            // This last yielded value becomes the result of the Wooroutine returned by LoadScene.
            yield return gameSceneLoadedResult;

        }

        /// <summary>
        /// Example: an adventure scene gives bundle, localization and cliffhanger text (3 paths),
        /// plus the video when downloadCliffhanger is true (4). Other scenes give bundle and
        /// localization only, and downloadCliffhanger is ignored for them.
        /// </summary>
        public static List<string> GetRelativePaths(string sceneId, bool isAdventureScene, bool downloadCliffhanger = true)
        {
            List<string> relativePaths;
            if (isAdventureScene)
            {
                relativePaths = new List<string>()
                {
                    SceneBundle(sceneId),
                    SceneLocalization(sceneId),
                    CliffhangerText(sceneId)
                };

                if (downloadCliffhanger)
                {
                    relativePaths.Add(CliffhangerVideo(sceneId));
                }
            }
            else
            {
                relativePaths = new List<string>()
                {
                    SceneBundle(sceneId),  
                    SceneLocalization(sceneId)
                };
            }

            return relativePaths;
        }
    }
}
