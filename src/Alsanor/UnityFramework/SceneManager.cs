/*
 * Tracks one registered scene root component per root type and loads Unity scenes whose names come
 * from those type names; for example, a type named MenuRoot maps to the scene "Menu".
 * LoadSceneInternal queues any setup callback under the type and starts at most one load routine
 * per type, which later callers share. After a load finishes, the root is found only if Register
 * was called for it by then. Registration stores the root, clears its loading entry and fires the
 * queued callbacks once. Unloading unregisters the roots on a scene's top-level objects before
 * starting Unity's asynchronous unload.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;
using Alsanor.Coroutines;

namespace Alsanor.UnityFramework
{
	public class SceneManager
	{
		private const string ROOT_SUFIX = "Root";
		private const string UNIDENTIFIED_ROOT = "UNIDENTIFIED_SCENE_ROOT";
		private static readonly int LENGTH_OF_ROOT = ROOT_SUFIX.Length;

		/// <summary>
		/// Holds every type in ASceneRoot's assembly that ASceneRoot is assignable from, including
		/// ASceneRoot itself; GetSceneRootType searches these by name.
		/// </summary>
		private static Type[] sceneRootTypes;

		private static SceneManager _instance;
		protected delegate IEnumerator LoadSceneRoutineDelegate(Type sceneRootType, bool loadAdditively, bool returnExistingScene);

		/// <summary>
		/// LoadSceneInternal calls through this delegate, so it must be set before any load runs;
		/// the constructor sets it, and the Instance getter constructs the object before any load
		/// call reaches it.
		/// </summary>
		protected static LoadSceneRoutineDelegate loadSceneRoutine;

		/// <summary>
		/// Holds the last root registered for each exact runtime type; a second Register for the
		/// same type replaces the first.
		/// </summary>
		private Dictionary<Type, ASceneRoot> sceneRootsByType = new Dictionary<Type, ASceneRoot>();
		/// <summary>
		/// An entry here makes concurrent LoadScene calls for the same type share one Wooroutine
		/// instead of loading the scene twice.
		/// </summary>
		private Dictionary<Type, Wooroutine<ASceneRoot>> scenesLoading = new Dictionary<Type, Wooroutine<ASceneRoot>>();
		/// <summary>
		/// Pending setup callbacks for each type are combined into one multicast delegate, which is
		/// removed after it is invoked once.
		/// </summary>
		private Dictionary<Type, Action<ASceneRoot>> scenesLoadedCallbacks = new Dictionary<Type, Action<ASceneRoot>>();

		protected SceneManager()
		{
			loadSceneRoutine = LoadSceneRoutine;
		}

		static SceneManager()
		{
			sceneRootTypes = Assembly
				.GetAssembly(typeof(ASceneRoot))
				.GetTypes()
				.Where(t => typeof(ASceneRoot).IsAssignableFrom(t))
				.ToArray();
		}
			
		public static SceneManager Instance {
			get {
				if (_instance == null) {
					_instance = new SceneManager();
				}
				return _instance;
			}
		}
			
		/// <summary>
		/// The setup callback receives the root cast to T. With returnExistingScene true, a root
		/// that is already registered is returned without loading the scene again.
		/// </summary>
		public static Wooroutine<ASceneRoot> LoadScene<T>(bool additively, Action<T> setupCallback = null, bool returnExistingScene = true)
			where T : ASceneRoot
		{
			return Instance.LoadSceneInternal(typeof(T), additively, returnExistingScene, root =>
			{
				SendCallback(root, setupCallback);
			});
		}

		/// <summary>
		/// Resolves only after the scene's root is available and its onInitialisedSignal has been
		/// awaited, and then yields the root as T.
		/// </summary>
		public static Wooroutine<T> LoadSceneAndAwaitInitialization<T>(bool additively, bool returnExistingScene = true)
			where T : ASceneRoot
		{
			return Instance.LoadSceneAndWaitInitalizationInternal<T>(typeof(T), additively, returnExistingScene);
		}

		public static Wooroutine<ASceneRoot> LoadScene(Type sceneRootType, bool additively, Action<ASceneRoot> setupCallback = null, bool returnExistingScene = true)
		{
			return Instance.LoadSceneInternal(sceneRootType, additively, returnExistingScene, root =>
			{
				SendCallback(root, setupCallback);
			});
		}

		public static Wooroutine<ASceneRoot> ReloadScene<T>(bool additively, Action<T> setupCallback = null)
			where T : ASceneRoot
		{
			return Instance.ReloadSceneInternal(additively, setupCallback);
		}

		/// <summary>
		/// Polls every frame until a root of T is registered; it never starts a load itself.
		/// </summary>
		public static Wooroutine<T> Await<T>() where T : ASceneRoot
		{
			return Instance.AwaitRoutine<T>().StartWooroutine<T>();
		}

		public static T Get<T>() where T : ASceneRoot
		{
			return Instance.GetInternal<T>();
		}

		public static ASceneRoot Get(Type type)
		{
			return Instance.GetInternal(type);
		}

		public static bool IsLoadedOrCurrentlyLoading<T>()
		{
			return IsLoadedOrCurrentlyLoading(typeof(T));
		}

		public static bool IsLoadedOrCurrentlyLoading(Type type)
		{
			return Instance.IsLoadedOrCurrentlyLoadingInternal(type);
		}
		
		public static bool Register(ASceneRoot sceneRoot)
		{
			return Instance.RegisterInternal(sceneRoot);
		}
			
		public static void Unregister(ASceneRoot sceneRoot)
		{
			Instance.UnregisterInternal(sceneRoot);
		}
			
		public static void UnregisterAll()
		{
			Instance.UnregisterAllInternal();
		}
			
		public static AsyncOperation Unload<T>() where T : ASceneRoot
		{
			return Unload(GetSceneName(typeof(T)));
		}
			
		public static AsyncOperation Unload(Type rootType)
		{
			return Unload(GetSceneName(rootType));
		}
			
		public static AsyncOperation Unload(string sceneName) 
		{
			var scene = UnityEngine.SceneManagement.SceneManager.GetSceneByName(sceneName);
			// A scene that is not loaded yields null, so callers must handle a null operation.
			if (scene.isLoaded)
			{
				// Roots leave the registry before the unload starts, so Get returns null for them
				// at once; only components on the scene's top-level objects are found.
				UnregisterASceneRootsOfScene(scene);
				return UnityEngine.SceneManagement.SceneManager.UnloadSceneAsync(sceneName);
			}
			return null;
		}
		
		private static void UnregisterASceneRootsOfScene(Scene scene)
		{
			var rootGameObjects = scene.GetRootGameObjects();
			foreach (var gameObject in rootGameObjects)
			{
				var aSceneRoot = gameObject.GetComponent<ASceneRoot>();
				if (aSceneRoot != null)
				{
					Unregister(aSceneRoot);
				}
			}
		}
		
		protected bool RegisterInternal(ASceneRoot sceneRoot)
		{
			// Returns true only for the first root registered while the registry is empty, for
			// example after UnregisterAll.
			var firstSceneLoaded = sceneRootsByType.Count == 0;
			var sceneRootType = sceneRoot.GetType();

			// Once this entry is removed, a later LoadScene for this type starts a fresh routine
			// even if the current routine has not finished.
			scenesLoading.Remove(sceneRootType);
			sceneRootsByType[sceneRootType] = sceneRoot;
			SendSceneLoadedCallback(sceneRoot);

			return firstSceneLoaded;
		}

		protected T GetInternal<T>() where T : ASceneRoot
		{
			return (T)GetInternal(typeof(T));
		}

		protected ASceneRoot GetInternal(Type type)
		{
			return sceneRootsByType.GetValueOrDefault(type);
		}

		private void UnregisterInternal(ASceneRoot sceneRoot)
		{
			var type = sceneRoot.GetType();
			// The identity check keeps a stale root from an older scene instance from removing a
			// newer root of the same type.
			if (sceneRootsByType.ContainsKey(type) && sceneRootsByType[type] == sceneRoot)
			{
				sceneRootsByType.Remove(type);
				scenesLoading.Remove(type);
			}
		}

		private void UnregisterAllInternal()
		{
			scenesLoading.Clear();
			sceneRootsByType.Clear();
		}

		private static void SendCallback<T>(ASceneRoot sceneRoot, Action<T> callback) where T : ASceneRoot
		{
			if (callback != null)
			{
				callback((T)sceneRoot);
			}
		}

		private Wooroutine<ASceneRoot> ReloadSceneInternal<T>(bool additively, Action<T> setupCallback) where T : ASceneRoot
		{
			var type = typeof(T);
			var existingScene = GetInternal(type);
			if (existingScene != null)
			{
				// The unload is started but not awaited. Because the root is unregistered at once,
				// the following load with returnExistingScene false performs a real scene load.
				Unload<T>();
			}

			return LoadSceneInternal(type, additively, false, root =>
			{
				SendCallback(root, setupCallback);
			});
		}

		private Wooroutine<ASceneRoot> LoadSceneInternal(Type sceneRootType, bool additively, bool returnExistingScene, Action<ASceneRoot> setupCallback)
		{
			AddCallback(sceneRootType, setupCallback);

			// If a load is already running, the new callback is still queued and the caller gets
			// the existing Wooroutine, so its additively and returnExistingScene arguments have no
			// effect.
			if (!scenesLoading.ContainsKey(sceneRootType))
			{
				scenesLoading[sceneRootType] = loadSceneRoutine(sceneRootType, additively, returnExistingScene).StartWooroutine<ASceneRoot>();
			}

			return scenesLoading[sceneRootType];
		}

		private Wooroutine<T> LoadSceneAndWaitInitalizationInternal<T>(Type sceneRootType, bool additively, bool returnExistingScene) where T : ASceneRoot
		{
			return LoadSceneAndAwaitInitializationRoutine<T>(sceneRootType, additively, returnExistingScene).StartWooroutine<T>();
		}
		private IEnumerator LoadSceneAndAwaitInitializationRoutine<T>(Type sceneRootType, bool additively, bool returnExistingScene) where T:ASceneRoot
		{
			var sceneWoo = LoadSceneInternal(sceneRootType, additively, returnExistingScene, null);
			yield return sceneWoo;
			// Waits on the root's own initialisation signal only after the scene load has produced
			// the root.
			yield return sceneWoo.ReturnValue.onInitialisedSignal.Await();
			yield return (T)sceneWoo.ReturnValue;
		}
		private void AddCallback(Type sceneRootType, Action<ASceneRoot> setupCallback)
		{
			if (setupCallback != null)
			{
				if (!scenesLoadedCallbacks.ContainsKey(sceneRootType))
				{
					// Seeding null lets += create the delegate, since combining null with a
					// delegate yields that delegate.
					scenesLoadedCallbacks[sceneRootType] = null;
				}
				scenesLoadedCallbacks[sceneRootType] += setupCallback;
			}
		}

		private IEnumerator LoadSceneRoutine(Type sceneRootType, bool loadAdditively, bool returnExistingScene)
		{
			var sceneName = GetSceneName(sceneRootType);
			var sceneRoot = returnExistingScene ? GetInternal(sceneRootType) : null;

			if (sceneRoot == null)
			{
				// After the asynchronous load completes, the root is read from the registry, so it
				// is found only if it registered during the load; otherwise the routine yields
				// null.
				yield return UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName,
					loadAdditively ? LoadSceneMode.Additive : LoadSceneMode.Single);
				sceneRoot = GetInternal(sceneRootType);
			}
			else
			{
				// An existing root does not pass through Register again, so its queued callbacks
				// are fired here instead.
				SendSceneLoadedCallback(sceneRoot);
			}
			yield return sceneRoot;
			// If Register already removed this entry, removing it again has no effect.
			scenesLoading.Remove(sceneRootType);
		}

		private void SendSceneLoadedCallback(ASceneRoot root)
		{
			var type = root.GetType();
			if (scenesLoadedCallbacks.ContainsKey(type))
			{
				// All callbacks queued for the type run together, and the entry is then removed so
				// none of them runs twice.
				SendCallback(root, scenesLoadedCallbacks[type]);
				scenesLoadedCallbacks.Remove(type);
			}
		}

		private IEnumerator AwaitRoutine<T>() where T : ASceneRoot
		{
			while (!sceneRootsByType.ContainsKey(typeof(T)))
			{
				yield return null;
			}
			yield return sceneRootsByType[typeof(T)];
		}

		private bool IsLoadedOrCurrentlyLoadingInternal(Type type)
		{
			return sceneRootsByType.ContainsKey(type) || scenesLoading.ContainsKey(type);
		}

		public static Type GetSceneRootType(string sceneName)
		{
			// For example, "menu" becomes "menuRoot", which matches a type named MenuRoot because
			// the comparison ignores case; the result is null when no type matches.
			var sceneRootTypeName = sceneName + ROOT_SUFIX;
			return Array.Find(sceneRootTypes, t => t.Name.EqualsIgnoreCase(sceneRootTypeName));
		}

		public static string GetSceneName(Type type)
		{
			// For example, MenuRoot loses its last four characters and maps to "Menu". A type name
			// without "Root" logs an error and returns the placeholder scene name.
			if (!type.Name.Contains(ROOT_SUFIX))
			{
				Debug.LogError("Type is not a scene root: " + type.Name);
				return UNIDENTIFIED_ROOT;
			}
			return type.Name.Substring(0, type.Name.Length - LENGTH_OF_ROOT);
		}
	}
}
