using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using GameServer;
using Newtonsoft.Json.Linq;
using Shared.Audio;
using UnityEngine;
using UnityEngine.Audio;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;

namespace Player
{
	/// Does Unity's part and no more: starts the game server's stand-in where the game's settings point, loads
	/// scene 0 (Bootstrap) on the engine stand-in and runs frames, printing the engine's log. A line typed at the
	/// console names a button of the loaded screens and presses it; "quit" ends.
	public static class Program
	{
		public static void Main()
		{
			var server = new GameServerStandIn { StateFile = System.IO.Path.Combine(Application.persistentDataPath, "server-player.json") };
			server.Logged += line => Console.WriteLine("[server] " + line);
			server.Start((string)JObject.Parse(Resources.Load<TextAsset>("EnvironmentConfig").text)["backendUrl"]);
			Engine.Logged += (message, type) => Console.WriteLine("[" + type + "] " + message);

			var input = new BlockingCollection<string>();
			new Thread(() =>
			{
				for (string line; (line = Console.ReadLine()) != null;)
					input.Add(line.Trim());
			}) { IsBackground = true }.Start();

			SceneManager.SceneContent["Bootstrap"] = BootstrapSceneContent;
			SceneManager.LoadScene(0);
			while (!Engine.QuitRequested)
			{
				Engine.Step();
				if (input.TryTake(out string line) && line.Length > 0)
				{
					if (line == "quit")
						break;
					Press(line);
				}
				Thread.Sleep(16);
			}
			Engine.Broadcast("OnApplicationQuit", null);
			server.Stop();
		}

		/// The Bootstrap scene holds the main-thread queue and the audio controller beside its root, the controller with a
		/// mixer of one group per audio group.
		public static void BootstrapSceneContent(Transform root)
		{
			new GameObject("MainThreadComputationQueue").AddComponent<Alsanor.ThreadSafe.MainThreadComputationQueue>().transform.SetParent(root, false);
			var holder = new GameObject("AudioController");
			holder.transform.SetParent(root, false);
			var mixer = (AudioMixer)Placeholders.Asset(typeof(AudioMixer), "Mixer");
			var controller = holder.AddComponent<AudioController>();
			controller.mixer = mixer;
			controller.masterGroup = mixer.FindMatchingGroups("Master")[0];
			controller.musicGroup = mixer.AddGroup(AudioGroup.Music.ToString());
			controller.sfxGroup = mixer.AddGroup(AudioGroup.SFX.ToString());
			controller.voiceGroup = mixer.AddGroup(AudioGroup.Voice.ToString());
		}

		static void Press(string name)
		{
			var buttons = UnityEngine.Object.FindObjectsOfType<MonoBehaviour>().OfType<IPointerClickHandler>().Cast<MonoBehaviour>().ToList();
			MonoBehaviour button = buttons.LastOrDefault(b => b.name == name);
			if (button == null)
				Console.WriteLine("No button named " + name + "; the screens show: " + string.Join(", ", buttons.Select(b => b.name).Distinct()));
			else
				ExecuteEvents.Execute(button.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
		}
	}
}
