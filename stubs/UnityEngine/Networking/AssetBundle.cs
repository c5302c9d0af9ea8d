// Stand-in for the Unity engine: asset bundles. A bundle is blank: its loads return blank placeholders of the
// asked type. Bundle bytes that are plain text name the bundle's assets, one per line; other bytes name none.
// Bytes that are a JSON object hold the bundle's text files, name and content, which load as text assets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace UnityEngine
{
	public class AssetBundle : Object
	{
		static readonly List<AssetBundle> bundles = new List<AssetBundle>();
		readonly string[] assetNames;
		readonly List<Object> loaded = new List<Object>();

		readonly Dictionary<string, string> texts = new Dictionary<string, string>();

		internal AssetBundle(byte[] data)
		{
			string text = Encoding.UTF8.GetString(data);
			// A bundle that holds text files lists them as a JSON object of name and content.
			if (text.TrimStart().StartsWith("{"))
				foreach (var entry in Newtonsoft.Json.JsonConvert.DeserializeObject<Dictionary<string, string>>(text))
					texts[entry.Key.ToLowerInvariant()] = entry.Value;
			assetNames = text.IndexOf('\0') >= 0 || text.IndexOf('\uFFFD') >= 0
				? new string[0]
				: texts.Count > 0 ? texts.Keys.ToArray()
				: text.Split('\n').Select(line => line.Trim().ToLowerInvariant()).Where(line => line.Length > 0).ToArray();
			bundles.Add(this);
		}

		public static AssetBundleCreateRequest LoadFromMemoryAsync(byte[] binary)
		{
			var request = new AssetBundleCreateRequest { assetBundle = new AssetBundle(binary) };
			request.Complete();
			return request;
		}

		public static void UnloadAllAssetBundles(bool unloadAllObjects)
		{
			foreach (AssetBundle bundle in bundles.ToList())
				bundle.Unload(unloadAllObjects);
		}

		public string[] GetAllAssetNames() { return (string[])assetNames.Clone(); }

		public T LoadAsset<T>(string name) where T : Object { return (T)Load(name, typeof(T)); }

		public Object LoadAsset(string name) { return Load(name, TypeOf(name)); }

		public AssetBundleRequest LoadAssetAsync<T>(string name) where T : Object
		{
			Object asset = Load(name, typeof(T));
			return Request(asset == null ? new Object[0] : new[] { asset });
		}

		public AssetBundleRequest LoadAllAssetsAsync() { return Request(assetNames.Select(name => Load(name, TypeOf(name))).Where(a => a != null).ToArray()); }

		public AssetBundleRequest LoadAllAssetsAsync<T>() where T : Object { return Request(assetNames.Select(name => Load(name, typeof(T))).Where(a => a != null).ToArray()); }

		public void Unload(bool unloadAllLoadedObjects)
		{
			if (unloadAllLoadedObjects)
				foreach (Object asset in loaded)
					Engine.DestroyNow(asset is Component c ? c.gameObject : asset);
			loaded.Clear();
			destroyed = true;
			bundles.Remove(this);
		}

		Object Load(string name, Type type)
		{
			Object asset = type == typeof(TextAsset) && texts.TryGetValue(name.ToLowerInvariant(), out string content)
				? new TextAsset(content) { name = Path.GetFileNameWithoutExtension(name) }
				: Placeholders.Asset(type, Path.GetFileNameWithoutExtension(name));
			if (asset != null)
				loaded.Add(asset);
			return asset;
		}

		static AssetBundleRequest Request(Object[] assets)
		{
			var request = new AssetBundleRequest { asset = assets.FirstOrDefault(), allAssets = assets };
			request.Complete();
			return request;
		}

		// What a bundle holds under a name, as its import makes it: images are sprites, text files text assets,
		// .asset files (the font bundles') TextMeshPro fonts.
		static Type TypeOf(string name)
		{
			switch (Path.GetExtension(name).ToLowerInvariant())
			{
				case ".png":
				case ".jpg":
				case ".jpeg":
				case ".psd":
				case ".tga":
					return typeof(Object).Assembly.GetType("UnityEngine.Sprite") ?? typeof(Object);
				case ".json":
				case ".txt":
				case ".bytes":
				case ".xml":
				case ".csv":
					return typeof(TextAsset);
				case ".asset":
					return typeof(Object).Assembly.GetType("TMPro.TMP_FontAsset") ?? typeof(Object);
				default:
					return typeof(Object);
			}
		}
	}

	public class AssetBundleCreateRequest : AsyncOperation
	{
		public AssetBundle assetBundle { get; internal set; }
	}

	public class AssetBundleRequest : AsyncOperation
	{
		public Object asset { get; internal set; }

		public Object[] allAssets { get; internal set; }
	}
}
