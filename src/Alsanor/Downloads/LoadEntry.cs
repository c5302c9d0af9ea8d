/*
 * Holds one path's load state. StartLoadRoutine fills the URL, cache flag and size, Load starts
 * the request as wooroutine, and completion pushes progress 1 to every registered LoadRequest.
 */
using System.Collections.Generic;
using Alsanor.Coroutines;

namespace Alsanor.Downloads
{
	/// <summary>
	/// One file or bundle to load; shared by every LoadRequest that asks for the same path.
	/// </summary>
	public abstract class LoadEntry : WWWRunner<object>
	{
		public readonly string relativePath;
		public string loadFromUrl;
		public bool loadsFromCache;
		public bool cacheData;
		public int size;
		public readonly List<LoadRequest> loadRequests = new List<LoadRequest>();
		public Wooroutine<object> wooroutine;

		protected LoadEntry(LoadUrl loadUrl)
		{
			relativePath = loadUrl.relativePath;
			loadFromUrl = loadUrl.remoteUrl;
		}

		public bool IsStarted
		{
			get { return wooroutine != null; }
		}

		public bool IsFinished
		{
			get { return IsStarted && wooroutine.Completed; }
		}

		public bool IsFailed
		{
			get { return IsFinished && wooroutine.HasError; }
		}

		public bool IsUnloaded { get; private set; }

		public int BytesLoaded
		{
			// Example: size 2000 at progress 0.25 gives 500; once finished it reports the full
			// size, even after a failure.
			get { return IsFinished ? size : (int)(progress * size); }
		}

		public void Load()
		{
			// Clearing the flag lets a reloaded entry be reused by DownloadService again.
			IsUnloaded = false;
			wooroutine = DoRequest();
		}

		public void Unload(bool unloadCompletely)
		{
			UnloadData(unloadCompletely);
			IsUnloaded = true;
		}

		protected abstract void UnloadData(bool unloadCompletely);

		protected override void HandleOnComplete(Wooroutine<object> requestRoutine)
		{
			progress = 1f;
			// Iterates over a copy, so a request may remove itself from loadRequests during its
			// update.
			foreach (var loadRequest in loadRequests.ToArray())
			{
				loadRequest.SendLoadProgressUpdate(progress);
			}
		}
	}
}
