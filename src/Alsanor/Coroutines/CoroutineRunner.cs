using UnityEngine;

namespace Alsanor.Coroutines
{
	/// <summary>
	/// The behaviour that runs routines that belong to no scene object. It lives on its own
	/// object that survives scene loads and is made again on first use after Shutdown.
	/// </summary>
	public class CoroutineRunner : MonoBehaviour
	{
		private static CoroutineRunner instance;

		public static CoroutineRunner Instance
		{
			get
			{
				if (instance == null)
				{
					var runnerObject = new GameObject("_CoroutineRunner");
					DontDestroyOnLoad(runnerObject);
					instance = runnerObject.AddComponent<CoroutineRunner>();
				}
				return instance;
			}
		}

		public static void Shutdown()
		{
			if (instance != null)
			{
				instance.StopAllCoroutines();
				Destroy(instance.gameObject);
				instance = null;
			}
		}
	}
}
