// Stand-in for the Unity engine: scenes. Scene files are not written: loading scene N makes a scene whose one
// root object holds the game's component named N + "Root", with blank placeholders for its empty scene fields.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine.Events;

namespace UnityEngine.SceneManagement
{
	public enum LoadSceneMode
	{
		Single,
		Additive
	}

	public struct Scene
	{
		internal int handleValue;

		public int handle { get { return handleValue; } }

		public string name { get { return SceneManager.Info(this)?.name; } }

		public int buildIndex { get { return SceneManager.Info(this)?.buildIndex ?? -1; } }

		public bool isLoaded { get { return SceneManager.Info(this)?.loaded ?? false; } }

		/// <summary>
		/// The path is built from the name in a fixed folder here, unlike Unity, which gives the
		/// scene asset's real path.
		/// </summary>
		public string path { get { return name == null ? null : "Assets/Scenes/" + name + ".unity"; } }

		public int rootCount { get { return GetRootGameObjects().Length; } }

		public bool IsValid() { return SceneManager.Info(this) != null; }

		public GameObject[] GetRootGameObjects()
		{
			Scene self = this;
			return Engine.AllGameObjects().Where(g => g.transform.parent == null && g.scene == self).ToArray();
		}

		public static bool operator ==(Scene a, Scene b) { return a.handleValue == b.handleValue; }

		public static bool operator !=(Scene a, Scene b) { return a.handleValue != b.handleValue; }

		public override bool Equals(object other) { return other is Scene s && s.handleValue == handleValue; }

		public override int GetHashCode() { return handleValue; }

		internal static Scene DontDestroyOnLoadScene { get { return SceneManager.DontDestroyScene; } }
	}

	public static class SceneManager
	{
		internal class SceneInfo
		{
			public string name;
			public int buildIndex;
			public bool loaded;
		}

		/// The scenes in build order; index 0 is Bootstrap, the one the host loads first.
		public static readonly List<string> BuildScenes = new List<string> { "Bootstrap" };

		static readonly Dictionary<int, SceneInfo> scenes = new Dictionary<int, SceneInfo>();
		static readonly List<Action> pending = new List<Action>();
		static int nextHandle;
		static Scene active;
		internal static float levelLoadTime;

		public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

		static SceneManager() { ResetScenes(); }

		internal static Scene DontDestroyScene { get; private set; }

		internal static SceneInfo Info(Scene scene) { return scenes.TryGetValue(scene.handleValue, out SceneInfo info) ? info : null; }

		internal static void ResetScenes()
		{
			scenes.Clear();
			pending.Clear();
			DontDestroyScene = Create("DontDestroyOnLoad", -1);
			active = Create("Untitled", -1);
		}

		static Scene Create(string name, int buildIndex)
		{
			int handle = ++nextHandle;
			scenes[handle] = new SceneInfo { name = name, buildIndex = buildIndex, loaded = true };
			return new Scene { handleValue = handle };
		}

		public static int sceneCount { get { return scenes.Values.Count(s => s.loaded) - 1; } }

		public static Scene GetActiveScene() { return active; }

		public static bool SetActiveScene(Scene scene)
		{
			if (!scene.isLoaded)
				return false;
			active = scene;
			return true;
		}

		public static Scene GetSceneAt(int index) { return new Scene { handleValue = scenes.Where(p => p.Value.loaded && p.Key != DontDestroyScene.handleValue).ElementAt(index).Key }; }

		public static Scene GetSceneByName(string name)
		{
			return new Scene { handleValue = scenes.Where(p => p.Value.loaded && p.Value.name == name).Select(p => p.Key).LastOrDefault() };
		}

		public static Scene GetSceneByBuildIndex(int buildIndex)
		{
			return new Scene { handleValue = scenes.Where(p => p.Value.loaded && p.Value.buildIndex == buildIndex).Select(p => p.Key).LastOrDefault() };
		}

		static string NameOf(int buildIndex) { return BuildScenes[buildIndex]; }

		public static void LoadScene(int sceneBuildIndex) { LoadScene(NameOf(sceneBuildIndex), LoadSceneMode.Single); }

		public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode) { LoadScene(NameOf(sceneBuildIndex), mode); }

		public static void LoadScene(string sceneName) { LoadScene(sceneName, LoadSceneMode.Single); }

		public static void LoadScene(string sceneName, LoadSceneMode mode) { LoadSceneAsync(sceneName, mode); }

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex) { return LoadSceneAsync(NameOf(sceneBuildIndex), LoadSceneMode.Single); }

		public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode) { return LoadSceneAsync(NameOf(sceneBuildIndex), mode); }

		public static AsyncOperation LoadSceneAsync(string sceneName) { return LoadSceneAsync(sceneName, LoadSceneMode.Single); }

		public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
		{
			var operation = new AsyncOperation();
			pending.Add(() => Load(sceneName, mode, operation));
			return operation;
		}

		public static AsyncOperation UnloadSceneAsync(string sceneName) { return UnloadSceneAsync(GetSceneByName(sceneName)); }

		public static AsyncOperation UnloadSceneAsync(int sceneBuildIndex) { return UnloadSceneAsync(GetSceneByBuildIndex(sceneBuildIndex)); }

		public static AsyncOperation UnloadSceneAsync(Scene scene)
		{
			var operation = new AsyncOperation();
			pending.Add(() =>
			{
				Unload(scene);
				operation.Complete();
			});
			return operation;
		}

		internal static void ProcessLoads()
		{
			List<Action> now = pending.ToList();
			pending.Clear();
			foreach (Action load in now)
				load();
		}

		static void Unload(Scene scene)
		{
			SceneInfo info = Info(scene);
			if (info == null || !info.loaded)
				return;
			foreach (GameObject root in scene.GetRootGameObjects())
				Engine.DestroyNow(root);
			info.loaded = false;
			// The last loaded scene can be unloaded here, leaving an invalid active scene, unlike
			// Unity, which refuses to unload the last scene.
			if (active == scene)
				active = new Scene { handleValue = scenes.Where(p => p.Value.loaded && p.Key != DontDestroyScene.handleValue).Select(p => p.Key).LastOrDefault() };
		}

		static void Load(string sceneName, LoadSceneMode mode, AsyncOperation operation)
		{
			if (mode == LoadSceneMode.Single)
				foreach (int handle in scenes.Where(p => p.Value.loaded && p.Key != DontDestroyScene.handleValue).Select(p => p.Key).ToList())
					Unload(new Scene { handleValue = handle });
			// A name missing from BuildScenes still loads, with build index -1, unlike Unity,
			// which refuses a scene that was not added to the build.
			Scene scene = Create(sceneName, BuildScenes.IndexOf(sceneName));
			if (mode == LoadSceneMode.Single)
				SetActiveScene(scene);
			levelLoadTime = Time.time;
			Engine.Write("Scene loaded: " + sceneName, LogType.Log);
			Type rootType = RootType(sceneName + "Root");
			if (rootType == null)
			{
				Debug.LogWarning("Scene " + sceneName + " has no root component " + sceneName + "Root");
				// A scene of a downloaded bundle holds only its content.
				if (SceneContent.TryGetValue(sceneName, out Action<Transform> content))
				{
					var holder = new GameObject(sceneName, false, true) { scene = scene };
					holder.activeSelfValue = false;
					content(holder.transform);
					holder.SetActive(true);
				}
			}
			else
				CreateRoot(scene, rootType);
			operation.Complete();
			sceneLoaded?.Invoke(scene, mode);
		}

		internal static Type RootType(string typeName)
		{
			// As the host loads every script assembly of the build, not only those already in use.
			foreach (string file in System.IO.Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
				if (!AppDomain.CurrentDomain.GetAssemblies().Any(a => a.GetName().Name == System.IO.Path.GetFileNameWithoutExtension(file)))
					try { Assembly.LoadFrom(file); } catch (BadImageFormatException) { }
			return AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a =>
			{
				try { return a.GetTypes(); }
				catch (ReflectionTypeLoadException e) { return e.Types.Where(t => t != null).ToArray(); }
			}).FirstOrDefault(t => t.Name == typeName && typeof(MonoBehaviour).IsAssignableFrom(t) && !t.IsAbstract);
		}

		/// What the host's scene holds besides its root, by scene name: the host builds it under the root before the
		/// scene wakes (the scene files themselves are not written).
		public static readonly Dictionary<string, Action<Transform>> SceneContent = new Dictionary<string, Action<Transform>>();

		static void CreateRoot(Scene scene, Type rootType)
		{
			var go = new GameObject(rootType.Name, false, true) { scene = scene };
			go.activeSelfValue = false;
			Component root = go.AddComponent(rootType);
			FillPlaceholders(root, 4);
			if (SceneContent.TryGetValue(scene.name, out Action<Transform> content))
				content(go.transform);
			go.SetActive(true);
		}

		/// Gives each empty scene field of the root a blank object or asset of its type, or an empty list or text, as the
		/// scene's content would, and so on for the blank objects down to the given depth; below it, no objects. A toggle's
		/// group stays empty, as a lone toggle's in a scene does (the parts of a control, its graphic or content, are filled).
		static void FillPlaceholders(Component root, int depth)
		{
			for (Type t = root.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
				{
					if (!(field.IsPublic || field.IsDefined(typeof(SerializeField), false)) || field.IsInitOnly || field.GetValue(root) != null || t == typeof(UI.Toggle) && field.FieldType == typeof(UI.ToggleGroup))
						continue;
					Type type = field.FieldType;
					if (type.IsAbstract && typeof(Component).IsAssignableFrom(type) && type.Assembly == typeof(Object).Assembly)
						type = type.Assembly.GetTypes().FirstOrDefault(t => type.IsAssignableFrom(t) && !t.IsAbstract) ?? type;
					if (type.IsArray)
						field.SetValue(root, Array.CreateInstance(type.GetElementType(), 0));
					else if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(List<>) || type == typeof(string))
						field.SetValue(root, type == typeof(string) ? "" : Activator.CreateInstance(type));
					else if (typeof(Object).IsAssignableFrom(type) && !typeof(Component).IsAssignableFrom(type) && type != typeof(GameObject) && !type.IsAbstract)
						field.SetValue(root, Placeholders.Asset(type, field.Name));
					else if (depth == 0)
						continue;
					else if (type == typeof(GameObject))
						field.SetValue(root, Placeholder(root, field.Name, false).gameObject);
					else if (typeof(Component).IsAssignableFrom(type) && !type.IsAbstract && !type.ContainsGenericParameters)
					{
						Transform holder = Placeholder(root, field.Name, typeof(RectTransform).IsAssignableFrom(type) || type.Namespace == "UnityEngine.UI" || type.Namespace == "TMPro");
						if (typeof(Transform).IsAssignableFrom(type))
							field.SetValue(root, holder);
						else
						{
							Component placeholder = holder.gameObject.AddComponent(type);
							FillPlaceholders(placeholder, depth - 1);
							field.SetValue(root, placeholder);
						}
					}
				}
		}

		static Transform Placeholder(Component root, string name, bool rect)
		{
			var go = new GameObject(name, rect, true);
			go.transform.SetParent(root.transform, false);
			return go.transform;
		}
	}
}
