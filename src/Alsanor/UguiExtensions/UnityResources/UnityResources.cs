/*
 * Wraps Unity's Resources API behind IUnityResources. Load and LoadAsync pass the path straight
 * through, while LoadComponent and LoadComponents first load a prefab GameObject by path and then
 * read components from it.
 */
using UnityEngine;

namespace Alsanor.UguiExtensions.UnityResources
{
    public class UnityResources : IUnityResources
    {
        public T Load<T>(string path) where T : Object
        {
            return UnityEngine.Resources.Load<T>(path);
        }

        public T LoadComponent<T>(string path)
        {
            GameObject result = Load<GameObject>(path);
            return result.GetComponent<T>();
        }

        public T[] LoadComponents<T>(string path,  bool recursive = false)
        {
            GameObject result = Load<GameObject>(path);
            // With recursive set, GetComponentsInChildren searches the root and its descendants;
            // otherwise only components on the root object itself are returned.
            return recursive ? result.GetComponentsInChildren<T>() : result.GetComponents<T>();
        }

        public ResourceRequest LoadAsync<T>(string path) where T : Object
        {
            return UnityEngine.Resources.LoadAsync<T>(path);
        }

        public AsyncOperation UnloadUnusedAssets()
        {
            return UnityEngine.Resources.UnloadUnusedAssets();
        }
    }
}
