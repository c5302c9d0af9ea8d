using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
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
			FyberPlugin.FyberCallback.AdAvailable = null;
			FyberPlugin.FyberCallback.AdStarted = null;
			FyberPlugin.FyberCallback.AdFinished = null;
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

		/// Boots and logs a new player in on this device by the login screen's play button, up to the intro.
		public void LogIn()
		{
			Boot();
			Press("playButton");
			Assert.True(RunUntil(() => SceneLoaded("AdvSceneCliffhanger")));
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
	/// What a scene file holds under a screen, for the tests that hand scene content in.
	public static class SceneFiles
	{
		// Each empty scene field of the component gets an object of its type, arrays three of them, buttons their labels,
		// to the given depth (the engine stand-in's blank placeholders lack what a scene puts beside them).
		public static T Fill<T>(T component, int depth) where T : Component
		{
			for (Type t = component.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!(field.IsPublic || field.IsDefined(typeof(SerializeField), false)) || field.IsInitOnly || field.IsNotSerialized
						|| field.GetCustomAttributes().Any(a => a.GetType().Name == "InjectAttribute"))
						continue;
					Type type = field.FieldType;
					object value = field.GetValue(component);
					if (value is Component existing && existing.transform.parent == component.transform)
					{
						if (existing is UnityEngine.UI.Button && existing.GetComponentsInChildren<TMPro.TextMeshProUGUI>(true).Length == 0)
							Child(existing.transform, "label").AddComponent<TMPro.TextMeshProUGUI>();
						if (depth > 1)
							Fill(existing, depth - 1);
					}
					if (type.IsArray && typeof(UnityEngine.Object).IsAssignableFrom(type.GetElementType()) && !typeof(Component).IsAssignableFrom(type.GetElementType()) && type.GetElementType() != typeof(GameObject) && (value == null || ((Array)value).Length == 0))
					{
						Array assets = Array.CreateInstance(type.GetElementType(), 3);
						for (int i = 0; i < 3; i++)
							assets.SetValue(Placeholders.Asset(type.GetElementType(), field.Name + i), i);
						field.SetValue(component, assets);
						continue;
					}
					if (type.IsArray && typeof(Component).IsAssignableFrom(type.GetElementType()) && (!type.GetElementType().IsAbstract || type.GetElementType() == typeof(TMPro.TMP_Text)) && (value == null || ((Array)value).Length == 0))
					{
						Array many = Array.CreateInstance(type.GetElementType(), 3);
						for (int i = 0; i < 3; i++)
							many.SetValue(Add(component.transform, field.Name + i, type.GetElementType(), depth - 1), i);
						field.SetValue(component, many);
						continue;
					}
					if (value != null)
						continue;
					if (typeof(UnityEngine.Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && !type.IsAbstract)
						field.SetValue(component, Placeholders.Asset(type, field.Name));
					else if (type == typeof(GameObject))
						field.SetValue(component, Child(component.transform, field.Name));
					else if (typeof(Component).IsAssignableFrom(type) && (!type.IsAbstract || type == typeof(TMPro.TMP_Text)) && !type.ContainsGenericParameters)
						field.SetValue(component, Add(component.transform, field.Name, type, depth - 1));
				}
			return component;
		}

		public static GameObject Child(Transform parent, string name)
		{
			var go = new GameObject(name, typeof(RectTransform));
			go.transform.SetParent(parent, false);
			return go;
		}

		public static Component Add(Transform parent, string name, Type type, int depth)
		{
			GameObject go = Child(parent, name);
			if (type == typeof(TMPro.TMP_Text))
				type = typeof(TMPro.TextMeshProUGUI);
			// What the component finds beside it on its object.
			if (type == typeof(HorizontalScrollRectSnap) || type == typeof(Alsanor.UI.TableView))
				Scrolling(go.transform);
			if (type == typeof(PearlsPeril.AdvScene.AdvItemSlot))
				go.AddComponent<UnityEngine.UI.Image>();
			Component c = typeof(Transform).IsAssignableFrom(type) ? go.transform : go.GetComponent(type) ?? go.AddComponent(type);
			if (c is UnityEngine.UI.Button)
				Child(go.transform, "label").AddComponent<TMPro.TextMeshProUGUI>();
			return depth > 0 ? Fill(c, depth) : c;
		}

		// A table or a snapping strip scrolls a content of its own inside its viewport.
		public static void Scrolling(Component scrolled)
		{
			var viewport = Child(scrolled.transform, "viewport");
			var scroll = scrolled.GetComponent<UnityEngine.UI.ScrollRect>() ?? scrolled.gameObject.AddComponent<UnityEngine.UI.ScrollRect>();
			scroll.content = (RectTransform)Child(viewport.transform, "content").transform;
			scroll.viewport = (RectTransform)viewport.transform;
			if (!scrolled.GetComponent<CanvasGroup>())
				scrolled.gameObject.AddComponent<CanvasGroup>();
		}
	}
}
