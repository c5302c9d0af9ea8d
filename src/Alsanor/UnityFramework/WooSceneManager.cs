/*
 * Loads Unity scenes by the type of their root behaviour and tracks them in three dictionaries
 * keyed by that type: registered roots, load enumerators still pending, and one pending after-load
 * callback. The root must be a component on the scene's first root GameObject. A load either
 * reuses a registered root or calls LoadSceneAsync. It then registers the root, runs the callback,
 * and dispatches the root's onInitialisedSignal and then OnSceneLoaded. A request for a type that
 * is already loading waits for registration instead of loading twice.
 */
using Alsanor.Coroutines;
using UnityEngine.SceneManagement;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using Alsanor.Signals;
using PearlsPeril.Shared;

namespace Alsanor.UnityFramework
{
	public class WooSceneManager : ISceneManager
	{
		const string ROOT_SUFIX = "Root";
		const string UNIDENTIFIED_ROOT = "UNIDENTIFIED_SCENE_ROOT";
		readonly int lengthOfRoot;

		readonly Dictionary<Type, ASceneRoot> sceneRootsDictionary;
		readonly Dictionary<Type, IEnumerator> scenesLoadingDictionary;
		readonly Dictionary<Type, Action<ASceneRoot>> onAfterLoadCallbacksDictionary;

		public WooSceneManager()
		{
			lengthOfRoot = ROOT_SUFIX.Length;
			sceneRootsDictionary = new Dictionary<Type, ASceneRoot>();
			scenesLoadingDictionary = new Dictionary<Type, IEnumerator>();
			onAfterLoadCallbacksDictionary = new Dictionary<Type, Action<ASceneRoot>>();
			OnSceneLoading = new PPSignal();
			OnSceneLoaded = new PPSignal();
			OnSceneLoadingError = new PPSignal();
		}

		public PPSignal OnSceneLoading { get; private set; }
		public PPSignal OnSceneLoaded { get; private set; }
		public PPSignal OnSceneLoadingError { get; private set; }
		
		/// <summary>
		/// Unload deregisters the old root at once, and returnExistingScene false forces a fresh
		/// LoadSceneAsync instead of returning the old root.
		/// </summary>
		public Wooroutine<T> ReloadScene<T>(bool additively, Action<T> onAfterLoadCallback = null) where T : ASceneRoot
		{
			if (IsLoaded<T>())
			{
				Unload<T>();
			}

			return LoadScene(additively, onAfterLoadCallback, false);
		}

		public Wooroutine<T> LoadSceneAndAwaitInitialization<T>(bool additively, bool returnExistingScene = true) where T : ASceneRoot
		{
			return PPAdapters.Routines.StartWooroutine<T>(LoadSceneAndAwaitInitializationRoutine<T>(additively, returnExistingScene), null);
		}


		/// <summary>
		/// After a load through LoadingSceneRoutine, the signal is dispatched in the same step that
		/// registers the root, so this wait finds the flag already set.
		/// </summary>
		IEnumerator LoadSceneAndAwaitInitializationRoutine<T>(bool additively, bool returnExistingScene) where T : ASceneRoot
		{
			var sceneWooRoutine = LoadScene<T> (additively, returnExistingScene: returnExistingScene);
			yield return sceneWooRoutine;
			yield return sceneWooRoutine.ReturnValue.onInitialisedSignal.Await();
			yield return (T)sceneWooRoutine.ReturnValue;
		}

		public Wooroutine<T> LoadScene<T>(bool additively, Action<T> onAfterLoadCallback = null, bool returnExistingScene = true) where T : ASceneRoot
		{
			// The wrapping lambda is never null, so it replaces any callback an earlier call
			// registered for the same type, even when onAfterLoadCallback is null.
			var loadingSceneRoutine = LoadScene(typeof(T), additively, (ASceneRoot root) => { SendCallback(root, onAfterLoadCallback); }, returnExistingScene);
			return  PPAdapters.Routines.StartWooroutine<T>(loadingSceneRoutine, null);
		}

		IEnumerator LoadScene(Type sceneRootType, bool additively, Action<ASceneRoot> onAfterLoadCallback = null, bool returnExistingScene = true)
		{
			AddAfterLoadCallback(sceneRootType, onAfterLoadCallback);

			// A second request while a load is pending polls for the registered root instead of
			// loading the scene again.
			if (scenesLoadingDictionary.ContainsKey(sceneRootType))
			{
				return AwaitRoutine(sceneRootType);
			}

			// The enumerator is stored before anything runs it, so IsLoading is true from this
			// call on; it only advances once the caller starts it as a Wooroutine.
			return scenesLoadingDictionary[sceneRootType] = LoadingSceneRoutine(sceneRootType, additively, returnExistingScene);
		}

		void AddAfterLoadCallback(Type sceneRootType, Action<ASceneRoot> onAfterLoadCallback)
		{
			if (null != onAfterLoadCallback)
			{
				if (false == onAfterLoadCallbacksDictionary.ContainsKey(sceneRootType))
				{
					onAfterLoadCallbacksDictionary[sceneRootType] = null;
				}

				// A later callback replaces an earlier one rather than being combined with it.
				onAfterLoadCallbacksDictionary[sceneRootType] = onAfterLoadCallback;
			}
		}

		protected virtual IEnumerator LoadingSceneRoutine(Type sceneRootType, bool loadAdditively, bool returnExistingScene)
		{
			OnSceneLoading.Dispatch();

			string sceneName = GetSceneName(sceneRootType);
			string modifiedSceneName = sceneName;
			
			ASceneRoot sceneRoot = returnExistingScene ? Get (sceneRootType) : null;
			
			if (sceneRoot == null)
			{
				yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(modifiedSceneName, loadAdditively ? LoadSceneMode.Additive : LoadSceneMode.Single);
				
				Scene scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(sceneName);
				
				var rootGameObjects = scene.GetRootGameObjects();
				if (rootGameObjects.Any())
				{
					// Only the first root GameObject is searched; a root component placed anywhere
					// else leads to SceneRootNotFoundException.
					sceneRoot = scene.GetRootGameObjects()[0].GetComponent(sceneRootType) as ASceneRoot;
				}
				
				if (sceneRoot == null)
				{
					OnSceneLoadingError.Dispatch();

					var message = "Failed to find the root for \"" + sceneName + "\". Are you trying to Get " + modifiedSceneName + "Root before it finishes loading?";
					throw new SceneRootNotFoundException(message);
				}
			}

			// Registering before the callback lets the callback Get the root, and dispatching
			// onInitialisedSignal after it lets awaiters rely on the callback's work being done.
			scenesLoadingDictionary.Remove(sceneRootType);

			Register(sceneRoot);

			SendAfterLoadCallback(sceneRoot);

			sceneRoot.onInitialisedSignal.Dispatch();

			OnSceneLoaded.Dispatch();

			yield return sceneRoot;
		}

		public void Register(ASceneRoot sceneRoot)
		{
			var sceneRootType = sceneRoot.GetType();
			sceneRootsDictionary[sceneRootType] = sceneRoot;
		}

		public void SendAfterLoadCallback(ASceneRoot sceneRoot)
		{
			var sceneRootType = sceneRoot.GetType();

			if (true == onAfterLoadCallbacksDictionary.ContainsKey(sceneRootType))
			{
				SendCallback(sceneRoot, onAfterLoadCallbacksDictionary[sceneRootType]);
			
				onAfterLoadCallbacksDictionary.Remove(sceneRootType);
			}
		}

		void SendCallback<T>(ASceneRoot sceneRoot, Action<T> callback) where T : ASceneRoot
		{
			if (callback != null)
			{
				callback((T) sceneRoot);
			}
		}

		public Wooroutine<T> Await<T>() where T : ASceneRoot
		{
			return PPAdapters.Routines.StartWooroutine<T>(AwaitRoutine<T>(), null);
		}

		IEnumerator AwaitRoutine<T>() where T : ASceneRoot
		{
			return AwaitRoutine(typeof(T));
		}

		IEnumerator AwaitRoutine(Type type)
		{
			// Polls once per frame and never ends if the type is never registered.
			while (false == sceneRootsDictionary.ContainsKey(type))
			{
				yield return null;
			}

			yield return sceneRootsDictionary[type];
		}

		public AsyncOperation Unload<T>() where T : ASceneRoot
		{
			return Unload(typeof(T));
		}

		public AsyncOperation Unload (Type rootType)
		{
			return Unload(GetSceneName(rootType));
		}

		public AsyncOperation Unload(string sceneName)
		{
			Scene scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(sceneName);

			// Returns null for a scene that is not loaded, without touching the dictionaries.
			if (scene.isLoaded)
			{
				UnregisterASceneRootsOfScene(scene);
				
				return UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(sceneName);
			}

			return null;
		}

		void UnregisterASceneRootsOfScene(Scene scene)
		{
			foreach (var sceneRootGameObject in scene.GetRootGameObjects())
			{
				var sceneRoot = sceneRootGameObject.GetComponent<ASceneRoot>();

				if (sceneRoot != null)
				{
					Unregister(sceneRoot);
				}
			}
		}

		public void Unregister(ASceneRoot sceneRoot)
		{
			var type = sceneRoot.GetType();

			// Only the instance currently registered is removed, so an older root of the same type
			// that is being destroyed cannot deregister a newer one.
			if (	sceneRootsDictionary.ContainsKey(type)
			    &&	sceneRootsDictionary[type] == sceneRoot)
			{
				sceneRootsDictionary.Remove(type);
				scenesLoadingDictionary.Remove(type);
			}
		}

		/// <summary>
		/// Forgets every root and pending load without unloading any scene; pending callbacks are
		/// kept.
		/// </summary>
		public void UnregisterAll()
		{
			scenesLoadingDictionary.Clear();
			sceneRootsDictionary.Clear();
		}

		public T Get<T>() where T : ASceneRoot
		{
			return (T)Get(typeof(T));
		}

		public ASceneRoot Get(Type type)
		{
			return sceneRootsDictionary.GetValueOrDefault(type);
		}

		public bool IsLoadedOrCurrentlyLoading<T>() where T : ASceneRoot
		{
			return IsLoadedOrCurrentlyLoading(typeof(T));
		}

		public bool IsLoadedOrCurrentlyLoading(Type type)
		{
			return sceneRootsDictionary.ContainsKey(type) || scenesLoadingDictionary.ContainsKey(type);
		}

		public bool IsLoaded<T>() where T : ASceneRoot
		{
			return sceneRootsDictionary.ContainsKey(typeof(T));
		}

		public bool IsLoading<T>() where T : ASceneRoot
		{
			return scenesLoadingDictionary.ContainsKey(typeof(T));
		}
		
		protected string GetSceneName(Type type)
		{
			// Contains accepts "Root" anywhere in the name, but the last four characters are
			// always cut off: "LoginRoot" gives "Login", and "RootMenu" gives "Root".
			if (type.Name.Contains(ROOT_SUFIX) == false)
			{
				Debug.LogError("Type is not a scene root: " + type.Name);
				return UNIDENTIFIED_ROOT;
			}
			var sceneName = type.Name.Substring(0, type.Name.Length - lengthOfRoot);
			return sceneName;
		}
	}

	public class SceneRootNotFoundException : Exception
	{
		public SceneRootNotFoundException(string message) :	base(message)
		{}
	}
}
