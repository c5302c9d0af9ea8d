// Stand-in for the Unity engine: frame time from a real clock.
using System.Diagnostics;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	/// <summary>
	/// Clocks advance only when BeginFrame and EndFrame run, and the first frame reports a zero
	/// delta.
	/// </summary>
	public static class Time
	{
		static readonly Stopwatch clock = Stopwatch.StartNew();
		static float lastFrameRealtime;

		public static float timeScale { get; set; } = 1f;

		public static float time { get; private set; }

		public static float deltaTime { get; private set; }

		public static float unscaledTime { get; private set; }

		public static float unscaledDeltaTime { get; private set; }

		public static float timeSinceLevelLoad { get { return time - SceneManager.levelLoadTime; } }

		public static int frameCount { get; private set; }

		public static float realtimeSinceStartup { get { return (float)clock.Elapsed.TotalSeconds; } }

		internal static void BeginFrame()
		{
			float now = realtimeSinceStartup;
			unscaledDeltaTime = frameCount == 0 ? 0f : now - lastFrameRealtime;
			lastFrameRealtime = now;
			deltaTime = unscaledDeltaTime * timeScale;
			unscaledTime += unscaledDeltaTime;
			time += deltaTime;
		}

		internal static void EndFrame() { frameCount++; }
	}
}
