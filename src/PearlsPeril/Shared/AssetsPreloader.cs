/*
 * Keeps a static queue of asset paths and drains it in one coroutine that downloads only while
 * wifi is available. QueueLoad adds a path unless it is already waiting. StartQueueProcessor
 * starts a drain only when none is running and entries exist. Each entry is dequeued once wifi is
 * up, then loaded unless it is cached and has no extractor. A loaded request is either handed to
 * the extractor or unloaded.
 */
namespace PearlsPeril.Shared
{
	using System;
	using System.Collections;
	using Alsanor.Coroutines;
	using Alsanor.Downloads;
	using UnityEngine;
	using System.Collections.Generic;
	using System.Linq;

	using MinMVC = Alsanor.MinMVC;

	public class AssetsPreloader : IAssetsPreloader
	{
		private const int		WIFI_TIMEOUT = 30;
		private struct WifiLoadEntry {
			public string relativePath;
			public Func<LoadRequest, IEnumerator> extractEnumerator;
		}

		/// <summary>
		/// The queue is static, so its entries are shared by every instance.
		/// </summary>
		static private readonly Queue<WifiLoadEntry>	WifiLoadEntries = new Queue<WifiLoadEntry>();

		[MinMVC.Inject]
		public PPDownloadService		downloadService;
		[MinMVC.Inject]
		public IWooroutineRunner		wooroutineRunner;

		private Coroutine				queueProcessorRoutine;

		public				AssetsPreloader()
		{

		}


		public void			QueueLoad(string relativePath, Func<LoadRequest, IEnumerator> extractor = null)
		{
			// Duplicates are checked only against waiting entries, so the extractor of a repeated
			// path is dropped. A path that has already been dequeued can be queued again.
			if(WifiLoadEntries.All(x => x.relativePath != relativePath))
			{
				WifiLoadEntries.Enqueue(new WifiLoadEntry() {
					relativePath = relativePath,
					extractEnumerator = extractor
				});
			}
		}

		public void			StartQueueProcessor()
		{
			if(queueProcessorRoutine == null && WifiLoadEntries.Count > 0)
			{
				queueProcessorRoutine = wooroutineRunner.StartCoroutine(ProcessQueueRoutine());
			}
		}

		private IEnumerator	ProcessQueueRoutine()
		{
			while (WifiLoadEntries.Count > 0)
			{
				if (!WaitForWifi.WifiAvailable)
				{
					var waitForWifi = new WaitForWifi(WIFI_TIMEOUT);
					yield return waitForWifi;
					// On timeout the loop ends before dequeuing, so the current entry and the rest
					// stay queued for a later start.
					if (waitForWifi.TimedOut)
					{
						break;
					}
				}

				WifiLoadEntry loadEntry = WifiLoadEntries.Dequeue();
				yield return wooroutineRunner.StartCoroutine(LoadIfOnWifiRoutine(loadEntry));
			}

			// Clearing the handle lets StartQueueProcessor begin a new run later.
			queueProcessorRoutine = null;
		}

		private IEnumerator	LoadIfOnWifiRoutine(WifiLoadEntry loadEntry)
		{
			// Load the asset if it's not cached
			var status = downloadService.GetDownloadStatus(loadEntry.relativePath);
			yield return status;
			// A cached asset with an extractor is still loaded so that the extractor receives a
			// request.
			if (status.ReturnValue.isCached && loadEntry.extractEnumerator == null)
			{
				yield break;
			}

			var request = downloadService.LoadAssets(loadEntry.relativePath.YieldOnItem());
			yield return request;
			
			if(loadEntry.extractEnumerator != null)
			{
				var extractor = loadEntry.extractEnumerator(request);
				// The extractor's steps are yielded from within this coroutine, and the request is
				// not unloaded on this branch.
				while(extractor.MoveNext())
				{
					yield return extractor.Current;
				}
			}
			else
			{
				request.Unload();
			}
		}
	}
}
