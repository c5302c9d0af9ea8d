/*
 * Contract for loading, awaiting and unloading scenes identified by the type of their root
 * component, with signals around loading and a registry of roots. Load calls return Wooroutines
 * that resolve to the root, while unloads return Unity AsyncOperations. Scenes can be unloaded by
 * root type or by scene name.
 */
using System;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.Signals;

namespace Alsanor.UnityFramework
{
	public interface ISceneManager
	{
		PPSignal OnSceneLoading { get; }
		PPSignal OnSceneLoaded { get; }
		PPSignal OnSceneLoadingError { get; }

		Wooroutine<T> LoadScene<T>(bool additively = true, Action<T> onAfterLoadCallback = null, bool returnExistingScene = true) where T : ASceneRoot;
		Wooroutine<T> LoadSceneAndAwaitInitialization<T>(bool additively = true, bool returnExistingScene = true) where T : ASceneRoot;
		Wooroutine<T> ReloadScene<T>(bool additively, Action<T> onAfterLoadCallback = null) where T : ASceneRoot;
		Wooroutine<T> Await<T>() where T : ASceneRoot;

		AsyncOperation Unload<T>() where T : ASceneRoot;
		AsyncOperation Unload(Type rootType);
		AsyncOperation Unload(string sceneName);

		void Register(ASceneRoot sceneRoot);
		void Unregister(ASceneRoot sceneRoot);
		void UnregisterAll();

		T Get<T>() where T : ASceneRoot;
		ASceneRoot Get(Type type);
		bool IsLoadedOrCurrentlyLoading<T>() where T : ASceneRoot;
		bool IsLoadedOrCurrentlyLoading(Type type);
		bool IsLoaded<T>() where T : ASceneRoot;
		bool IsLoading<T>() where T : ASceneRoot;
	}
}
