/*
 * Component and hierarchy helpers: fetch-or-add components, set layers through a whole subtree,
 * and reassign shaders.
 */
using UnityEngine;

public static class GameObjectExtensions
{
	public static T EnsureComponent<T>(this GameObject gameObject) where T : Component
	{
		T component = gameObject.GetComponent<T>();
		// Unity's != treats a destroyed component as null, so a fresh one is added.
		return component != null ? component : gameObject.AddComponent<T>();
	}

	public static T EnsureComponent<T>(this Component component) where T : Component
	{
		return component.gameObject.EnsureComponent<T>();
	}

	public static void SetLayerRecursively(this GameObject gameObject, int layer)
	{
		gameObject.layer = layer;
		// Enumerating a transform yields its direct children; the recursion reaches every depth.
		foreach (Transform child in gameObject.transform)
		{
			child.gameObject.SetLayerRecursively(layer);
		}
	}

	// Materials loaded from asset bundles lose their shaders' links; each is found again by name.
	public static void ReplaceShadersFromAssetBundles(this GameObject gameObject)
	{
		// Passing true includes renderers on inactive objects; changing sharedMaterial affects
		// every renderer that uses it.
		foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>(true))
		{
			if (renderer.sharedMaterial != null && renderer.sharedMaterial.shader != null)
			{
				renderer.sharedMaterial.shader = Shader.Find(renderer.sharedMaterial.shader.name);
			}
		}
	}
}
