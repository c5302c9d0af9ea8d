// Stand-in for the Unity engine: assets. Resources.Load reads the files that the game ships (src/Resources,
// copied beside the program): a TextAsset from .json/.txt/.bytes, a ScriptableObject from the JSON of its
// serialized fields, a prefab (.prefab) as an object holding the components its JSON names by class, with their
// serialized fields. Art and other prefabs are not shipped: they load as blank placeholders.
using System;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine.SceneManagement;

namespace UnityEngine
{
	public class ScriptableObject : Object
	{
		public static T CreateInstance<T>() where T : ScriptableObject { return (T)CreateInstance(typeof(T)); }

		public static ScriptableObject CreateInstance(Type type)
		{
			var so = (ScriptableObject)Activator.CreateInstance(type, true);
			Engine.Message(so, "Awake", null);
			Engine.Message(so, "OnEnable", null);
			return so;
		}
	}

	public class TextAsset : Object
	{
		readonly byte[] data;

		public TextAsset() : this("") { }

		public TextAsset(string text) { data = System.Text.Encoding.UTF8.GetBytes(text); }

		internal TextAsset(byte[] data) { this.data = data; }

		public string text { get { return System.Text.Encoding.UTF8.GetString(data); } }

		public byte[] bytes { get { return data; } }

		public override string ToString() { return text; }
	}

	public class ResourceRequest : AsyncOperation
	{
		public Object asset { get; internal set; }
	}

	public static class Resources
	{
		/// The folder of the shipped resources.
		public static string Root { get; set; } = Path.Combine(AppContext.BaseDirectory, "Resources");

		static string Find(string path)
		{
			string folder = Path.GetDirectoryName(Path.Combine(Root, path));
			if (!Directory.Exists(folder))
				return null;
			return Directory.GetFiles(folder, Path.GetFileName(path) + ".*").FirstOrDefault();
		}

		public static T Load<T>(string path) where T : Object { return (T)Load(path, typeof(T)); }

		public static Object Load(string path) { return Load(path, typeof(Object)); }

		public static Object Load(string path, Type type)
		{
			string file = Find(path);
			if (typeof(ScriptableObject).IsAssignableFrom(type))
			{
				if (file == null)
					return Placeholders.Asset(type, Path.GetFileName(path));
				var so = (ScriptableObject)Activator.CreateInstance(type, true);
				JsonConvert.PopulateObject(File.ReadAllText(file), so, new JsonSerializerSettings { ContractResolver = JsonUtility.FieldResolver.Instance });
				so.name = Path.GetFileName(path);
				// Only Awake is sent to a loaded ScriptableObject here, unlike Unity, which also
				// calls OnEnable when it loads one.
				Engine.Message(so, "Awake", null);
				return so;
			}
			if (file != null && file.EndsWith(".prefab") && (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type)))
			{
				var prefab = (GameObject)Placeholders.Asset(typeof(GameObject), Path.GetFileName(path));
				foreach (var component in Newtonsoft.Json.Linq.JObject.Parse(File.ReadAllText(file)))
					JsonConvert.PopulateObject(component.Value.ToString(), prefab.AddComponent(SceneManager.RootType(component.Key)), new JsonSerializerSettings { ContractResolver = JsonUtility.FieldResolver.Instance });
				return type == typeof(GameObject) ? prefab : prefab.GetComponent(type);
			}
			if (type == typeof(TextAsset) || (type == typeof(Object) && file != null))
				return file == null ? null : new TextAsset(File.ReadAllBytes(file)) { name = Path.GetFileName(path) };
			return Placeholders.Asset(type, Path.GetFileName(path));
		}

		/// <summary>
		/// This always returns an empty array in this stub, unlike Unity, which loads every asset
		/// of the type in the folder.
		/// </summary>
		public static T[] LoadAll<T>(string path) where T : Object { return new T[0]; }

		public static ResourceRequest LoadAsync<T>(string path) where T : Object { return LoadAsync(path, typeof(T)); }

		public static ResourceRequest LoadAsync(string path, Type type)
		{
			// The load runs and completes during the call here, unlike Unity, where the request is
			// normally not yet done when the method returns.
			var request = new ResourceRequest { asset = Load(path, type) };
			request.Complete();
			return request;
		}

		public static T GetBuiltinResource<T>(string path) where T : Object { return (T)Placeholders.Asset(typeof(T), path); }

		public static AsyncOperation UnloadUnusedAssets()
		{
			var operation = new AsyncOperation();
			operation.Complete();
			return operation;
		}

		/// <summary>
		/// This does nothing here, unlike Unity, which frees the asset's memory.
		/// </summary>
		public static void UnloadAsset(Object assetToUnload) { }
	}

	/// Blank stand-ins for art and prefabs, which are not shipped.
	public static class Placeholders
	{
		public static Object Asset(Type type, string name)
		{
			if (type == typeof(GameObject) || type == typeof(Object))
			{
				var go = new GameObject(name, false, true);
				go.activeSelfValue = false;
				go.scene = Scene.DontDestroyOnLoadScene;
				return go;
			}
			if (typeof(Component).IsAssignableFrom(type))
			{
				var go = (GameObject)Asset(typeof(GameObject), name);
				return go.AddComponent(type);
			}
			if (type.IsAbstract || type.GetConstructor(Type.EmptyTypes) == null && type.GetConstructors(System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).All(c => c.GetParameters().Length > 0))
				return null;
			var asset = typeof(ScriptableObject).IsAssignableFrom(type) ? ScriptableObject.CreateInstance(type) : (Object)Activator.CreateInstance(type, true);
			asset.name = name;
			return asset;
		}
	}
}
