using UnityEngine;

namespace PearlsPeril.Shared
{
	public static class GameObjectExtensions
	{
		public static T EnsureComponent<T>(this GameObject gameObject) where T : Component
		{
			T component = gameObject.GetComponent<T>();
			return component != null ? component : gameObject.AddComponent<T>();
		}
	}
}
