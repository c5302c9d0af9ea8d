/*
 * Interface over Unity resource loading, by asset or component type, synchronous or async, plus
 * unloading of unused assets.
 */
using UnityEngine;

namespace Alsanor.UguiExtensions.UnityResources
{
	public interface IUnityResources
	{
		T Load<T>(string path) where T : Object;

		T LoadComponent<T>(string path);

		T[] LoadComponents<T>(string path, bool recursive = false);

		ResourceRequest LoadAsync<T>(string path) where T : Object;

		AsyncOperation UnloadUnusedAssets();
	}
}
