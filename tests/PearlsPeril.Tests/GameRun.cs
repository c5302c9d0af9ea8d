using System;
using System.IO;
using System.Linq;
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
			System.Environment.SetEnvironmentVariable("GAME_DATA_DIR", Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N")));
			PlayerPrefs.Reload();
			Engine.Reset();
			Server.Start((string)JObject.Parse(Resources.Load<TextAsset>("EnvironmentConfig").text)["backendUrl"]);
		}

		public void Boot()
		{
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

		public void Press(string buttonName)
		{
			var button = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().OfType<IPointerClickHandler>().Cast<MonoBehaviour>().Last(b => b.name == buttonName);
			ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		}

		public void Dispose()
		{
			Engine.Reset();
			Server.Stop();
		}
	}
}
