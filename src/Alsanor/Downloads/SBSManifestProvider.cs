using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using UnityEngine;
using PearlsPeril.Shared;
using Alsanor.Coroutines;

namespace Alsanor.Downloads
{
	/// <summary>
	/// Reads the server manifest (primary URL, else the fallback) once and maps each relative path
	/// to its newest entry; files shipped in the streaming assets are the bundled versions.
	/// </summary>
	public class SBSManifestProvider : AManifestProvider
	{
		public static readonly string prefixedBundledDirectory = "file://" + Application.streamingAssetsPath + "/";

		string primaryManifestUrl;
		string fallbackManifestUrl;
		SBSManifest manifest;

		public SBSManifestProvider(string sbsId)
		{
		}

		public void SetManifestUrls(string primaryManifestUrl, string fallbackManifestUrl)
		{
			this.primaryManifestUrl = primaryManifestUrl;
			this.fallbackManifestUrl = fallbackManifestUrl;
			// Dropping the manifest makes the next lookup download it again from the new URLs.
			manifest = null;
		}

		public override Wooroutine<IManifestEntry> GetManifestEntry(string url, AssetVersionMode assetVersionMode)
		{
			return GetManifestEntryRoutine(url, assetVersionMode).StartWooroutine<IManifestEntry>();
		}

		IEnumerator GetManifestEntryRoutine(string relativePath, AssetVersionMode assetVersionMode)
		{
			var bundled = new BundledEntry(relativePath);
			bool bundledExists = File.Exists(Path.Combine(Application.streamingAssetsPath, relativePath));
			// ForceBundledManifest returns the bundled entry even when the file is absent;
			// UseBundledVersionPrimarily does so only when the file exists.
			if (assetVersionMode == AssetVersionMode.ForceBundledManifest || (assetVersionMode == AssetVersionMode.UseBundledVersionPrimarily && bundledExists))
			{
				yield return bundled;
				yield break;
			}
			if (manifest == null)
			{
				yield return LoadManifest(primaryManifestUrl);
			}
			// The fallback is tried only when the primary gave no manifest; while none is held,
			// every lookup downloads again.
			if (manifest == null)
			{
				yield return LoadManifest(fallbackManifestUrl);
			}
			var versions = manifest == null ? null : manifest.GetValueOrDefault(relativePath);
			// The highest fileVersion wins; for example, versions 3, 7 and 5 give 7. For equal
			// versions the later one in the list wins, because OrderBy is stable.
			yield return versions == null || versions.Count == 0 ? bundled : (IManifestEntry)versions.OrderBy(entry => entry.fileVersion).Last();
		}

		IEnumerator LoadManifest(string manifestUrl)
		{
			if (string.IsNullOrEmpty(manifestUrl))
			{
				yield break;
			}
			var www = new WWW(manifestUrl);
			yield return www;
			if (string.IsNullOrEmpty(www.error))
			{
				manifest = JsonConvert.DeserializeObject<SBSManifest>(www.text);
			}
		}

		class BundledEntry : IManifestEntry
		{
			public BundledEntry(string relativePath)
			{
				Url = prefixedBundledDirectory + relativePath;
			}

			public string Url { get; private set; }
			public int Size { get { return 0; } }
			public int FileVersion { get { return 0; } }
			public string Crc { get { return null; } }
		}
	}
}
