/*
 * Creates a named GameObject carrying T, with hide flags, optional persistence across scenes and
 * an optional destroy callback.
 */
using System;
using UnityEngine;

public static class UnityUtil
{
	public static T CreateGameObjectWithBehaviour<T>(string name, bool dontDestroyOnLoad = false, HideFlags hideFlags = HideFlags.None, Action onDestroy = null) where T : Component
	{
		var gameObject = new GameObject(name);
		gameObject.hideFlags = hideFlags;
		if (dontDestroyOnLoad)
		{
			UnityEngine.Object.DontDestroyOnLoad(gameObject);
		}
		if (onDestroy != null)
		{
			// Added only when an action is given, since OnDestroy calls it without a null check.
			gameObject.AddComponent<DestroyCallback>().onDestroy = onDestroy;
		}
		return gameObject.AddComponent<T>();
	}

	class DestroyCallback : MonoBehaviour
	{
		public Action onDestroy;

		void OnDestroy()
		{
			onDestroy();
		}
	}
}
