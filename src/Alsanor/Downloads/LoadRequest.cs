/*
 * Groups load entries into one request that a Unity coroutine can yield on until every entry has
 * finished. The constructor registers the request with each entry, and Unload unregisters it after
 * unloading that entry. Typed getters find an entry by relative path and throw
 * LoadEntryNotFoundException when none matches. Progress listeners get a LoadProgress built from
 * totals summed over all entries, and the entries are only hooked up when the first listener
 * arrives.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PearlsPeril.Shared;
using UnityEngine;

namespace Alsanor.Downloads
{
	public class LoadRequest : CustomYieldInstruction
	{
		public class LoadEntryNotFoundException : Exception
		{
			public LoadEntryNotFoundException (string message) : base (message)
			{
			}
		}

		/// <summary>
		/// Backing delegate for LoadProgressUpdate; its null state decides whether the entries
		/// still need to be hooked up.
		/// </summary>
		private event Action<LoadProgress> loadProgressUpdate;

		private LoadEntry[] loadEntries;

		public event Action<LoadProgress> LoadProgressUpdate {
			// The load enries only report their own progress and it isn't aggregated by the load request. 
			// To prevent useless calculations every time a load entry notifies us about its own progress
			// we register our handler to each load entry only when needed. 
			add {
				if (loadProgressUpdate == null) {
					for (int i = 0; i < loadEntries.Length; i++) {
						loadEntries [i].onProgress += SendLoadProgressUpdate;
					}
				}
				loadProgressUpdate += value;
			}

			remove {
				loadProgressUpdate -= value;
			}
		}

		/// <summary>
		/// Array.TrueForAll returns true on an empty array, so a request with no entries never
		/// makes the coroutine wait.
		/// </summary>
		public override bool keepWaiting => !IsFinished;

		public bool IsFinished => Array.TrueForAll (loadEntries, e => e.IsFinished);

		/// <summary>
		/// True if at least one entry failed; on an empty array this is false.
		/// </summary>
		public bool IsFailed => !Array.TrueForAll (loadEntries, e => !e.IsFailed);

		public bool IsUnloaded => !Array.TrueForAll (loadEntries, e => !e.IsUnloaded);

		public IEnumerable<LoadEntry> Failures => from e in loadEntries where e.IsFailed select e;

		private IEnumerable<AssetBundleLoadEntry> AssetBundleLoadEntries => from LoadEntry e in loadEntries where e is AssetBundleLoadEntry select (AssetBundleLoadEntry) e;

		public IEnumerable<AssetBundle> AssetBundles => AssetBundleLoadEntries.Select ((entry) => entry.AssetBundle);

		private IEnumerable<FileLoadEntry> FileLoadEntries => from LoadEntry e in loadEntries where e is FileLoadEntry select (FileLoadEntry) e;

		/// <summary>
		/// Entries that have not started are skipped, so a request whose started entries all read
		/// from cache, or one with no entries, counts as cache-only.
		/// </summary>
		private bool LoadsSolelyFromCache {
			get {
				for (int i = 0; i < loadEntries.Length; i++) {
					if (loadEntries [i].IsStarted && !loadEntries [i].loadsFromCache) {
						return false;
					}
				}
				return true;
			}
		}

		/// <summary>
		/// Sums the declared sizes of all entries; for example, entries of 100 and 300 give 400.
		/// </summary>
		private int CompleteSize {
			get {
				int complete = 0;
				for (int i = 0; i < loadEntries.Length; i++) {
					complete += loadEntries [i].size;
				}
				return complete;
			}
		}

		public LoadRequest(LoadEntry[] loadEntries)
		{
			this.loadEntries = loadEntries;

			// Each entry keeps a list of the requests that use it, so one entry can serve several
			// requests.
			for (var i = 0; i < loadEntries.Length; i++) {
				loadEntries[i].loadRequests.AddIfNotAlreadyPresent(this);
			}
		}

		private int BytesLoaded {
			get {
				int loaded = 0;
				for (int i = 0; i < loadEntries.Length; i++) {
					loaded += loadEntries [i].BytesLoaded;
				}
				return loaded;
			}
		}

		private T GetLoadEntry<T>(string relativePath) where T : LoadEntry
		{
			// The match is cast with 'as', so an entry with the right path but the wrong type
			// gives null and throws the same not-found exception as a missing path.
			var entry = Array.Find (loadEntries, (e) => e.relativePath == relativePath) as T;

			if (entry == null) {
				throw new LoadEntryNotFoundException (relativePath);
			}

			return entry;
		}

		private AssetBundleLoadEntry GetAssetBundleLoadEntry (string assetBundlePath)
		{
			return this.GetLoadEntry<AssetBundleLoadEntry>(assetBundlePath);
		}

		public AssetBundle GetAssetBundle(string assetBundlePath)
		{
			var bundle = this.GetAssetBundleLoadEntry(assetBundlePath).AssetBundle;
			// An entry that exists but holds no bundle raises MissingAssetBundleException with the
			// entry's path.
			if (bundle == null) {
				throw new MissingAssetBundleException(this.GetAssetBundleLoadEntry(assetBundlePath).relativePath);
			}
			return bundle;
		}

		private FileLoadEntry GetFileLoadEntry (string filePath)
		{
			return this.GetLoadEntry<FileLoadEntry> (filePath);
		}

		public byte[] GetBytes (string filePath)
		{
			return GetFileLoadEntry (filePath).Bytes;
		}

		private PPAudioFileLoadEntry GetAudioFileLoadEntry (string filePath)
		{
			return this.GetLoadEntry<PPAudioFileLoadEntry> (filePath);
		}

		public AudioClip GetAudioClip (string filePath)
		{
			return GetAudioFileLoadEntry (filePath).AudioClip;
		}

		public string GetString (string filePath, Encoding encoding = null)
		{
			// UTF-8 is used when no encoding is passed.
			encoding = encoding ?? Encoding.UTF8;

			return encoding.GetString (GetBytes (filePath));
		}

		public string GetUrlToLoadFrom (string relativePath)
		{
			// Unlike GetLoadEntry, this lookup accepts an entry of any type.
			var entry = Array.Find (loadEntries, (e) => e.relativePath == relativePath);
			if (entry == null) {
				throw new LoadEntryNotFoundException (relativePath);
			}
			return entry.loadFromUrl;
		}

		/// <summary>
		/// The progress argument is ignored, and totals are recomputed over all entries on every
		/// call; for example, 150 of 400 bytes gives LoadProgress(150, 400, cache flag).
		/// </summary>
		public void SendLoadProgressUpdate(float progress)
		{
			if (loadProgressUpdate != null) {
				loadProgressUpdate(new LoadProgress(BytesLoaded, CompleteSize, LoadsSolelyFromCache));
			}
		}

		/// <summary>
		/// The flag is handed to each entry's Unload, and then this request is removed from that
		/// entry's list of requests.
		/// </summary>
		public void Unload(bool unloadAllLoadedObjects = false)
		{
			for (var i = 0; i < loadEntries.Length; i++) {
				loadEntries[i].Unload(unloadAllLoadedObjects);
				loadEntries[i].loadRequests.Remove(this);
			}
		}
	}
}
