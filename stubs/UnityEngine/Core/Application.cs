// Stand-in for the Unity engine: the application, its paths and its log, under one data folder
// (the GAME_DATA_DIR environment variable, or .data in the working directory); the streaming assets are
// the files that the game ships (src/StreamingAssets, copied beside the program).
using System;
using System.IO;

namespace UnityEngine
{
	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);

		public static event LogCallback logMessageReceived;

		static string Root
		{
			get
			{
				string root = Path.GetFullPath(Environment.GetEnvironmentVariable("GAME_DATA_DIR") ?? ".data");
				Directory.CreateDirectory(root);
				return root;
			}
		}

		static string Folder(string name)
		{
			string path = Path.Combine(Root, name);
			Directory.CreateDirectory(path);
			return path;
		}

		public static string persistentDataPath { get { return Folder("persistent"); } }

		public static string dataPath { get { return Folder("data"); } }

		public static string temporaryCachePath { get { return Folder("cache"); } }

		public static string streamingAssetsPath { get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); } }

		public static string absoluteURL { get; set; } = "";

		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		public static bool isMobilePlatform { get { return true; } }

		public static bool isEditor { get { return false; } }

		public static bool isPlaying { get { return true; } }

		public static NetworkReachability internetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

		public static int targetFrameRate { get; set; } = 60;

		public static void OpenURL(string url)
		{
			Engine.Write("OpenURL " + url, LogType.Log);
		}

		public static void Quit()
		{
			Engine.Broadcast("OnApplicationQuit", null);
			Engine.QuitRequested = true;
		}

		internal static void Report(string condition, string stackTrace, LogType type)
		{
			logMessageReceived?.Invoke(condition, stackTrace, type);
		}
	}
}
