using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using GameServer;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace PearlsPeril.Tests
{
	/// The game as the player runs it: the server's stand-in where the settings point, scene 0 loaded on the
	/// engine's stand-in, frames stepped until a condition holds.
	public sealed class GameRun : IDisposable
	{
		public readonly GameServerStandIn Server = new GameServerStandIn();

		public GameRun()
		{
			// What an earlier run writes as it ends stays in its own folder.
			Engine.Reset();
			string dataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
			System.Environment.SetEnvironmentVariable("GAME_DATA_DIR", dataFolder);
			PlayerPrefs.Reload();
			// A new process of the game: nothing of an earlier run stays registered.
			PearlsPeril.Shared.PPAdapters.SceneManager.UnregisterAll();
			PearlsPeril.Shared.PPAdapters.Routines.PrepareForReset();
			Alsanor.Coroutines.CoroutineRunner.Shutdown();
			PearlsPeril.Bootstrap.GameContext.Purge();
			Alsanor.Services.Tracking.Tracking.onSessionStart = null;
			// The settings point the game at this machine; each run takes a free port of its own.
			string resources = Path.Combine(dataFolder, "Resources");
			CopyFolder(Path.Combine(AppContext.BaseDirectory, "Resources"), resources);
			var config = JObject.Parse(File.ReadAllText(Path.Combine(resources, "EnvironmentConfig.json")));
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			config["backendUrl"] = "http://127.0.0.1:" + ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			File.WriteAllText(Path.Combine(resources, "EnvironmentConfig.json"), config.ToString());
			Resources.Root = resources;
			Server.Start((string)config["backendUrl"]);
		}

		static void CopyFolder(string from, string to)
		{
			foreach (string file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
			{
				string target = Path.Combine(to, Path.GetRelativePath(from, file));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target);
			}
		}

		public void Boot()
		{
			SceneManager.SceneContent["Bootstrap"] = Player.Program.BootstrapSceneContent;
			SceneManager.LoadScene(0);
		}

		public bool RunUntil(Func<bool> done, float seconds = 20f)
		{
			var end = DateTime.UtcNow.AddSeconds(seconds);
			while (DateTime.UtcNow < end)
			{
				Engine.Step();
				if (done())
					return true;
				Thread.Sleep(2);
			}
			return false;
		}

		public bool SceneLoaded(string name)
		{
			return SceneManager.GetSceneByName(name).isLoaded;
		}

		/// Waits until a button of that name shows on the loaded screens, then taps it.
		public void Press(string buttonName)
		{
			MonoBehaviour button = null;
			Assert.True(RunUntil(() => (button = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().OfType<IPointerClickHandler>().Cast<MonoBehaviour>().LastOrDefault(b => b.name == buttonName)) != null), buttonName + " never showed");
			ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		}

		public void Dispose()
		{
			Engine.Reset();
			Server.Stop();
		}
	}
}
