/*
 * Downloads the optional sale-theme and seasonal UI asset bundles and pulls their sprites out for
 * the island UI. Load starts LoadRoutine, which builds the list of bundle paths, requests them in
 * one call, forwards progress through OnLoadProgressUpdate, and then fills saleAssets and
 * seasonalItemsUIAssets. Callers subscribe to Finished, which fires once; Unload releases the
 * bundles afterwards.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using PearlsPeril.Shared;
using PearlsPeril.Shop;
using UnityEngine;
using Alsanor.Core.Utilities;
using Alsanor.Downloads;
using Alsanor.Lambda.Control.Concurrent;

namespace PearlsPeril.Island
{
	public class IslandAdditionalUILoader
	{
		public event System.Action<LoadProgress> OnLoadProgressUpdate;

		/// <summary>
		/// Adding a handler after loading has finished calls it at once instead of storing it, so
		/// late subscribers are not missed.
		/// </summary>
		public event System.Action Finished
		{
			add
			{
				if(IsFinished)
					value();
				else
					finished += value;
			}
			remove
			{
				finished -= value;
			}
		}

		public bool Started { get; private set; }
		public bool HasToLoadAssets { get; private set; }
		public bool IsFinished { get; private set; }
		private System.Action finished;

		public SaleThemeAssets saleAssets;
		public SeasonalItemsUIAssets seasonalItemsUIAssets;

		private LoadRequest loadRequest;

		public Coroutine Load(string salesThemeToLoad, string seasonToLoad, PPDownloadService ppDownloadService)
		{
			return PPAdapters.Routines.StartCoroutine(LoadRoutine(salesThemeToLoad, seasonToLoad, ppDownloadService));
		}

		IEnumerator LoadRoutine(string salesThemeToLoad, string seasonToLoad, PPDownloadService ppDownloadService)
		{
			Started = true;

			// Holds zero, one or two paths; with neither name given, no request is made and the
			// routine finishes before its first yield.
			var bundles = Enumerable.Empty<string>();

			if(!salesThemeToLoad.IsNullOrEmpty())
				bundles = bundles.Concat(GetSalesThemeRelativePath(salesThemeToLoad).YieldOnItem());

			if(!seasonToLoad.IsNullOrEmpty())
				bundles = bundles.Concat(GetSeasonalItemUIUrl().YieldOnItem());

			if(!bundles.IsNullOrEmptyEnumerable())
			{
				HasToLoadAssets = true;
				loadRequest = ppDownloadService.LoadAssets(bundles, true, false, AssetVersionMode.UseServerVersionPrimarily);
				loadRequest.LoadProgressUpdate += SendLoadProgressUpdate;
				yield return loadRequest;
				loadRequest.LoadProgressUpdate -= SendLoadProgressUpdate;

				// On failure the first failure's exception is dispatched and the routine waits
				// forever, so IsFinished stays false and Finished never fires.
				if(loadRequest.IsFailed)
					yield return loadRequest.Failures.First().wooroutine.DispatchExceptionAndYieldForever(ex =>
					{
						Async.DispatchException(ex);
					});

				if(!salesThemeToLoad.IsNullOrEmpty())
				{
					// Each bundle must hold a sprite whose file name contains the wanted word,
					// since First throws when none matches; when several match, the first one
					// wins.
					var abRequest = loadRequest.GetAssetBundle(GetSalesThemeRelativePath(salesThemeToLoad)).LoadAllAssetsAsync<Sprite>();
					yield return abRequest;
					saleAssets = new SaleThemeAssets
					{
						icon = abRequest.allAssets.First(a => Path.GetFileNameWithoutExtension(a.name).Contains("icon")) as Sprite,
						character = abRequest.allAssets.First(a => Path.GetFileNameWithoutExtension(a.name).Contains("character")) as Sprite
					};
				}

				if(!seasonToLoad.IsNullOrEmpty())
				{
					var abRequest = loadRequest.GetAssetBundle(GetSeasonalItemUIUrl()).LoadAllAssetsAsync<Sprite>();
					yield return abRequest;
					seasonalItemsUIAssets = new SeasonalItemsUIAssets
					{
						icon = abRequest.allAssets.First(a => Path.GetFileNameWithoutExtension(a.name).Contains("icon")) as Sprite,
						teaser = abRequest.allAssets.First(a => Path.GetFileNameWithoutExtension(a.name).Contains("teaser")) as Sprite
					};
				}
			}

			IsFinished = true;
			// Handlers are cleared after the call, so each one runs only once.
			if(finished != null)
			{
				finished();
				finished = null;
			}
		}

		public void Unload()
		{
			if(loadRequest != null)
				loadRequest.Unload(true);
		}

		void SendLoadProgressUpdate(LoadProgress progress)
		{
			if(OnLoadProgressUpdate != null)
				OnLoadProgressUpdate(progress);
		}

		private string GetSeasonalItemUIUrl()
		{
			return "seasonal_ui/seasonal_ui." + PPAdapters.Device.Resolution;
		}

		/// <summary>
		/// For theme "summer" this gives "sales/summer." followed by the device resolution; the
		/// seasonal path is built the same way.
		/// </summary>
		private string GetSalesThemeRelativePath(string salesThemeToLoad)
		{
			return string.Format("sales/{0}.{1}", salesThemeToLoad, PPAdapters.Device.Resolution);
		}
	}
}
