/*
 * Loads, tracks and unloads Unity scenes by root type. Each root class maps to a scene name by
 * dropping the "Root" suffix. Loads run as wooroutines: LoadScene marks the name in
 * scenesLoadingList, and the routine loads the scene, finds the root on its first root object, and
 * calls SetupData and then InitSceneRoutine. Only then does the name move from the loading list to
 * sceneRootsDictionary. IsLoaded, Get and Await read that dictionary, so a root counts as loaded
 * only after its init finishes.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using JetBrains.Annotations;
using PearlsPeril.Collections;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.SceneManagement;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using Alsanor.Signals;

namespace PearlsPeril.SceneFramework
{
    [UsedImplicitly]
    public class PearlSceneManager : IPearlSceneManager
    {
        private const string ROOT_SUFFIX = "Root";

        /// <summary>
        /// Cached length of ROOT_SUFFIX, which is the number of characters GetSceneName strips from
        /// a type name.
        /// </summary>
        private readonly int lengthOfRoot;
        /// <summary>
        /// Registered roots keyed by scene name. An entry exists only after a load has finished its
        /// init, or after Register was called directly.
        /// </summary>
        private readonly Dictionary<string, MonoBehaviour> sceneRootsDictionary;
        /// <summary>
        /// Scene names whose load has started but is not yet registered. LoadScene uses this list
        /// to reject a second concurrent load of the same scene.
        /// </summary>
        private readonly List<string> scenesLoadingList;
        /// <summary>
        /// Scene name returned for any type whose name lacks "Root", so all such types share one
        /// key.
        /// </summary>
        private const string UNIDENTIFIED_ROOT = "UNIDENTIFIED_SCENE_ROOT";

        [Inject]
        public IWooroutineRunner wooroutineRunner;
        public PPSignal OnSceneLoadingError { get; private set; }

        public PearlSceneManager()
        {
            lengthOfRoot = ROOT_SUFFIX.Length;
            sceneRootsDictionary = new Dictionary<string, MonoBehaviour>();
            scenesLoadingList = new List<string>();
            OnSceneLoadingError = new PPSignal();
        }

        /// <summary>
        /// If the scene is registered, unloads it first. It then starts a fresh load with
        /// returnExistingScene false, so the dropped root is never reused.
        /// </summary>
        public Wooroutine<T> ReloadScene<T, TParams>(bool additively, TParams parameters) where T : AParamSceneRoot<TParams> where TParams : AParam
        {
            if (IsLoaded<T, TParams>())
            {
                Unload<TParams>(typeof(T));
            }
            return LoadScene<T, TParams>(additively, parameters, false);
        }

        public Wooroutine<T> ReloadUiScene<T, TParams>(bool additively, TParams parameters, bool waitForCloseUi) where T : AUiSceneRoot<TParams> where TParams : AParam
        {
            return wooroutineRunner.StartWooroutine<T>(ReloadUiSceneRoutine<T, TParams>(additively, parameters, waitForCloseUi));
        }

        /// <summary>
        /// When the scene is registered, this optionally waits for its close transitions and then
        /// yields the unload operation, so the old scene is gone before the new load starts. Unload
        /// returns null for a scene that is not loaded, and yielding null just waits one frame.
        /// </summary>
        private IEnumerator ReloadUiSceneRoutine<T, TParams>(bool additively, TParams parameters, bool waitForCloseUi) where T : AUiSceneRoot<TParams> where TParams : AParam
        {
            if (IsLoaded<T, TParams>())
            {
                if (waitForCloseUi)
                {
                    T root = Get<T, TParams>();
                    yield return root.CloseUi();
                }

                yield return Unload<TParams>(typeof(T));
            }

            Wooroutine<T> loadSceneWoo = LoadScene<T, TParams>(additively, parameters, false);
            yield return loadSceneWoo;

            // Yielding the loaded root last makes it the return value of the wooroutine started in
            // ReloadUiScene.
            yield return loadSceneWoo.ReturnValue;
        }

        public Wooroutine<TRoot> LoadUiSceneAndShow<TRoot, TParams>(bool additively, TParams parameters, bool returnExistingScene = true)
            where TRoot : AUiSceneRoot<TParams> where TParams : AParam
        {
            return wooroutineRunner.StartWooroutine<TRoot>(LoadUiSceneAndShowRoutine<TRoot, TParams>(additively, parameters, returnExistingScene));
        }

        private IEnumerator LoadUiSceneAndShowRoutine<TRoot, TParams>(bool additively, TParams parameters, bool returnExistingScene = true)
            where TRoot : AUiSceneRoot<TParams> where TParams : AParam
        {
            // Reuses a registered root when returnExistingScene is true. ShowUi is started but not
            // awaited, so the returned root may still be running its in-transitions.
            Wooroutine<TRoot> loadSceneWoo = LoadScene<TRoot, TParams>(additively, parameters, returnExistingScene);
            yield return loadSceneWoo;

            TRoot sceneRoot = loadSceneWoo.ReturnValue;
            sceneRoot.ShowUi();
            yield return sceneRoot;
        }

        /// <summary>
        /// The name is recorded before the routine starts, so a second call for the same scene,
        /// even in the same frame, throws SceneLoadingException.
        /// </summary>
        public Wooroutine<TRoot> LoadScene<TRoot, TParams>(bool additively, TParams parameters, bool returnExistingScene = true) where TRoot : AParamSceneRoot<TParams> where TParams : AParam
        {
            string sceneName = GetSceneName(typeof(TRoot));

            if (!scenesLoadingList.Contains(sceneName))
            {
                scenesLoadingList.Add(sceneName);
                return wooroutineRunner.StartWooroutine<TRoot>(LoadSceneWithParamsRoutine(sceneName, typeof(TRoot), additively, parameters, returnExistingScene));
            }

            throw new SceneLoadingException("Requested scene is already being loaded: " + sceneName);
        }

        protected virtual IEnumerator LoadSceneWithParamsRoutine<TParams>(string sceneName, Type sceneRootType, bool loadAdditively, TParams parameters, bool returnExistingScene) where TParams : AParam
        {
            // With returnExistingScene, a registered root skips the scene load but still receives
            // SetupData and InitSceneRoutine with the new parameters.
            AParamSceneRoot<TParams> sceneRoot = returnExistingScene? Get<TParams>(sceneName) : null;
            if (sceneRoot == null)
            {
                yield return SceneManager.LoadSceneAsync(sceneName,
                loadAdditively ? LoadSceneMode.Additive : LoadSceneMode.Single);

                var scene = SceneManager.GetSceneByName(sceneName);
                // Only the first root GameObject of the loaded scene is searched for a component
                // of sceneRootType. A missing or differently typed component leaves sceneRoot
                // null.
                if (scene.GetRootGameObjects().Any())
                {
                    sceneRoot = scene.GetRootGameObjects()[0].GetComponent(sceneRootType) as AParamSceneRoot<TParams>;
                }

                if (sceneRoot == null)
                {
                    // Listeners on OnSceneLoadingError are notified before the exception ends the
                    // routine.
                    OnSceneLoadingError.Dispatch();
                    string error = "Failed to find the root for \"" + sceneName + "\". Are you trying to Get " + sceneName + "Root before it finishes loading?";
                    throw new Alsanor.UnityFramework.SceneRootNotFoundException(error);
                }
            }
            yield return null;
            sceneRoot.SetupData(parameters);
            yield return sceneRoot.InitSceneRoutine();
            // The name leaves the loading list and enters the dictionary only after
            // InitSceneRoutine completes, so IsLoaded and Await see the root only once it is
            // initialised.
            scenesLoadingList.Remove(sceneName);
            Register(sceneRoot);

            // We return sceneRoot here so out coroutine can expose this return value
            yield return sceneRoot;
        }

        /// <summary>
        /// Overwrites any root already stored under the same scene name.
        /// </summary>
        public void Register<TParams>(AParamSceneRoot<TParams> sceneRoot) where TParams : AParam
        {
            string sceneName = GetSceneName(sceneRoot.GetType());
            sceneRootsDictionary[sceneName] = sceneRoot;
        }


        public Wooroutine<T> Await<T, TParams>() where T : AParamSceneRoot<TParams> where TParams : AParam
        {
            return wooroutineRunner.StartWooroutine<T>(AwaitRoutine<T, TParams>());
        }

        /// <summary>
        /// Polls once per frame until a root is registered under T's scene name, then yields that
        /// root as the return value. It keeps waiting for as long as none is registered.
        /// </summary>
        private IEnumerator AwaitRoutine<T, TParam>() where T : AParamSceneRoot<TParam> where TParam : AParam
        {
            while (!sceneRootsDictionary.ContainsKey(GetSceneName(typeof(T))))
            {
                yield return null;
            }

            yield return sceneRootsDictionary[GetSceneName(typeof(T))];
        }

        public AsyncOperation Unload<TParams>(Type rootType) where TParams : AParam
        {
            return Unload<TParams>(GetSceneName(rootType));
        }

        /// <summary>
        /// Returns null when the scene is not loaded. Otherwise it unregisters the scene's roots
        /// first, so lookups stop returning them while the unload runs.
        /// </summary>
        private AsyncOperation Unload<TParams>(string sceneName) where TParams : AParam
        {
            var scene = SceneManager.GetSceneByName(sceneName);
            if (scene.isLoaded)
            {
                UnregisterASceneRootsOfScene<TParams>(scene);
                return SceneManager.UnloadSceneAsync(sceneName);
            }

            return null;
        }

        /// <summary>
        /// Only root GameObjects are checked, and only components that are AParamSceneRoot for this
        /// exact TParams are found.
        /// </summary>
        private void UnregisterASceneRootsOfScene<TParams>(Scene scene) where TParams : AParam
        {
            foreach (var gameObject in scene.GetRootGameObjects())
            {
                var sceneRoot = gameObject.GetComponent<AParamSceneRoot<TParams>>();
                if (sceneRoot != null)
                {
                    Unregister(sceneRoot);
                }
            }
        }

        /// <summary>
        /// Removes the entry only if it holds this exact instance, so a destroyed older root cannot
        /// drop a newer root registered under the same name. In that case the loading entry is
        /// cleared too.
        /// </summary>
        public void Unregister<TParams>(AParamSceneRoot<TParams> sceneRoot) where TParams : AParam
        {
            string sceneName = GetSceneName(sceneRoot.GetType());
            if (sceneRootsDictionary.ContainsKey(sceneName) && sceneRootsDictionary[sceneName] == sceneRoot)
            {
                sceneRootsDictionary.Remove(sceneName);
                scenesLoadingList.Remove(sceneName);
            }
        }

        /// <summary>
        /// Forgets every registered root and pending load without unloading any scene.
        /// </summary>
        public void UnregisterAll()
        {
            scenesLoadingList.Clear();
            sceneRootsDictionary.Clear();
        }

        public T Get<T, TParams>() where T : AParamSceneRoot<TParams> where TParams : AParam
        {
            return (T) Get<TParams>(GetSceneName(typeof(T)));
        }

        /// <summary>
        /// Returns null when nothing is registered under sceneName.
        /// </summary>
        private AParamSceneRoot<TParams> Get<TParams>(string sceneName) where TParams : AParam
        {
            return (AParamSceneRoot<TParams>) sceneRootsDictionary.GetValueOrDefault(sceneName);
        }

        public bool IsLoadedOrCurrentlyLoading<T, TParams>() where T : AParamSceneRoot<TParams> where TParams : AParam
        {
            return IsLoadedOrCurrentlyLoading(GetSceneName(typeof(T)));
        }

        private bool IsLoadedOrCurrentlyLoading(string sceneName)
        {
            return sceneRootsDictionary.ContainsKey(sceneName) || scenesLoadingList.Contains(sceneName);
        }

        public bool IsLoaded<T, TParams>() where T : AParamSceneRoot<TParams> where TParams : AParam
        {
            return sceneRootsDictionary.ContainsKey(GetSceneName(typeof(T)));
        }

        public bool IsLoading<T, TParams>() where T : AParamSceneRoot<TParams> where TParams : AParam
        {
            return scenesLoadingList.Contains(GetSceneName(typeof(T)));
        }

        /// <summary>
        /// Example: CollectionsIntroRoot gives CollectionsIntro, and a name without "Root" gives
        /// UNIDENTIFIED_ROOT.
        /// </summary>
        protected string GetSceneName(Type type)
        {
            if (!type.Name.Contains(ROOT_SUFFIX))
                return UNIDENTIFIED_ROOT;

            var scene = type.Name.Substring(0, type.Name.Length - lengthOfRoot);
            return scene;
        }
    }
}
