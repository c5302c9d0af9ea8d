/*
 * Turns relative paths into shared load entries and starts each one loading at once. GetLoadEntry
 * reuses the live entry kept for a path or creates one through the subclass, stores it and starts
 * StartLoadRoutine. That routine fills a missing URL, size and version from the manifest provider,
 * prefers the local cache file via GetStatus, and then calls Load. GetDownloadStatus and
 * GetRemoteUrl run the same manifest lookup without loading.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using PearlsPeril.Shared;
using Alsanor.Coroutines;

namespace Alsanor.Downloads
{
	/// <summary>
	/// Hands out one load entry per relative path; the manifest decides where each is loaded
	/// from, and loaded files are kept in the file cache when cacheData is set.
	/// </summary>
	public abstract class DownloadService
	{
		readonly Dictionary<string, LoadEntry> loadEntries = new Dictionary<string, LoadEntry>();

		protected abstract AManifestProvider ManifestProvider { get; }

		protected abstract LoadEntry CreateLoadEntry(LoadUrl loadUrl);

		public static string GetCachePath(string relativePath)
		{
			return Path.Combine(Application.temporaryCachePath, "downloads", relativePath);
		}

		public LoadRequest LoadAssets(IEnumerable<string> relativePaths, bool cacheData = true, bool forceReload = false, AssetVersionMode versionMode = AssetVersionMode.UseServerVersionPrimarily)
		{
			return LoadAssets(relativePaths.Select(path => new LoadUrl(path)), cacheData, forceReload, versionMode);
		}

		public LoadRequest LoadAssets(IEnumerable<LoadUrl> loadUrls, bool cacheData = true, bool forceReload = false, AssetVersionMode versionMode = AssetVersionMode.UseServerVersionPrimarily)
		{
			// ToArray runs GetLoadEntry for every URL right away, so all loads start here even if
			// the request is never read. A path listed twice in one call yields the same entry
			// twice unless forceReload is set.
			return new LoadRequest(loadUrls.Select(loadUrl => GetLoadEntry(loadUrl, cacheData, forceReload, versionMode)).ToArray());
		}

		LoadEntry GetLoadEntry(LoadUrl loadUrl, bool cacheData, bool forceReload, AssetVersionMode versionMode)
		{
			LoadEntry entry;
			// An existing entry is reused, even while it is still loading, unless a reload is
			// forced, it failed, it was unloaded, or it is a finished bundle whose AssetBundle has
			// been destroyed. On reuse, this call's cacheData and versionMode have no effect.
			if (!forceReload && loadEntries.TryGetValue(loadUrl.relativePath, out entry) && !entry.IsFailed && !entry.IsUnloaded && !(entry.IsFinished && entry is AssetBundleLoadEntry bundleEntry && !bundleEntry.AssetBundle))
			{
				return entry;
			}
			entry = CreateLoadEntry(loadUrl);
			entry.cacheData = cacheData;
			loadEntries[loadUrl.relativePath] = entry;
			// The entry is stored before its routine starts, so a request made before the manifest
			// answers finds it and reuses it.
			StartLoadRoutine(entry, versionMode).StartCoroutine();
			return entry;
		}

		IEnumerator StartLoadRoutine(LoadEntry entry, AssetVersionMode versionMode)
		{
			// When a URL is already given, the manifest is skipped and loadsFromCache and size
			// keep their defaults, false and 0.
			if (entry.loadFromUrl == null)
			{
				var manifestEntry = ManifestProvider.GetManifestEntry(entry.relativePath, versionMode);
				yield return manifestEntry;
				var status = GetStatus(entry.relativePath, manifestEntry.ReturnValue);
				entry.loadFromUrl = status.loadFromUrl;
				entry.loadsFromCache = status.isCached;
				entry.size = manifestEntry.ReturnValue.Size;
				var bundleEntry = entry as AssetBundleLoadEntry;
				if (bundleEntry != null)
				{
					bundleEntry.Version = manifestEntry.ReturnValue.FileVersion;
					bundleEntry.Crc = manifestEntry.ReturnValue.Crc;
				}
			}
			entry.Load();
		}

		static DownloadStatus GetStatus(string relativePath, IManifestEntry manifestEntry)
		{
			string cachePath = GetCachePath(relativePath);
			if (File.Exists(cachePath))
			{
				return new DownloadStatus { isCached = true, loadFromUrl = "file://" + cachePath };
			}
			// Otherwise the remote URL is used, and isCached reflects Unity's own cache for that
			// URL and file version. For example, version 4 cached earlier with the manifest now at
			// 5 gives false.
			return new DownloadStatus { isCached = Caching.IsVersionCached(manifestEntry.Url, manifestEntry.FileVersion), loadFromUrl = manifestEntry.Url };
		}

		public Wooroutine<DownloadStatus> GetDownloadStatus(string relativePath, bool useServerVersion = true)
		{
			return DownloadStatusRoutine(relativePath, useServerVersion ? AssetVersionMode.UseServerVersionPrimarily : AssetVersionMode.UseBundledVersionPrimarily).StartWooroutine<DownloadStatus>();
		}

		IEnumerator DownloadStatusRoutine(string relativePath, AssetVersionMode versionMode)
		{
			var manifestEntry = ManifestProvider.GetManifestEntry(relativePath, versionMode);
			yield return manifestEntry;
			yield return GetStatus(relativePath, manifestEntry.ReturnValue);
		}

		public Wooroutine<string> GetRemoteUrl(string relativePath)
		{
			return RemoteUrlRoutine(relativePath).StartWooroutine<string>();
		}

		IEnumerator RemoteUrlRoutine(string relativePath)
		{
			var manifestEntry = ManifestProvider.GetManifestEntry(relativePath, AssetVersionMode.UseServerVersionPrimarily);
			yield return manifestEntry;
			yield return manifestEntry.ReturnValue.Url;
		}

		/// <summary>
		/// Forgets the entry without unloading it, so the next request creates a new entry that no
		/// longer finds the cache file.
		/// </summary>
		public void RemoveFileFromCache(string relativePath)
		{
			loadEntries.Remove(relativePath);
			string cachePath = GetCachePath(relativePath);
			if (File.Exists(cachePath))
			{
				File.Delete(cachePath);
			}
		}

		public void Clear()
		{
			foreach (var entry in loadEntries.Values)
			{
				entry.Unload(true);
			}
			loadEntries.Clear();
		}
	}
}
