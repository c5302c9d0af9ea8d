/*
 * Once per session, queues asset bundles for the player's last unlocked chapter and, unless that
 * is the final chapter, the next one. Each chapter is taken as scenes 1 to 6, and every bundle of
 * a scene is queued. The prologue bundle is the exception: it is queued only for unplayed scenes,
 * with a callback that reads its character map and queues each character bundle. The session flag
 * is set before any work, so the pass is not repeated in the same session even if it fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Bootstrap;
using PearlsPeril.Prologue;
using UnityEngine;
using Alsanor.Downloads;
using Alsanor.MinMVC;

namespace PearlsPeril.Shared
{
	public class PreloadChapters
	{
		private const string PRELOAD_CHECK_KEY = "PRELOAD_CHAPTERS";

		[Inject] public IAssetsPreloader assetsPreloader;
		[Inject] public ISceneService sceneService;
		[Inject] public ISessionService sessionService;

		public void Execute()
		{
			if (sessionService.HasSessionFlag(PRELOAD_CHECK_KEY))
			{
				return;
			}
			sessionService.SetSessionFlag(PRELOAD_CHECK_KEY);

			var chapterNumber = sceneService.LastUnlockedChapterNumber;
			QueueChapterAssets(chapterNumber);

			if (!sceneService.IsLastChapter(chapterNumber))
			{
				QueueChapterAssets(chapterNumber + 1);
			}

			assetsPreloader.StartQueueProcessor();
		}

		private void QueueChapterAssets(int chapterNumber)
		{
			int firstSceneNumber = 1;
			int lastSceneNumber = 6;
			for (int sceneNumber = firstSceneNumber; sceneNumber <= lastSceneNumber; sceneNumber++)
			{
				QueueSceneRelatedAssets(SceneService.GetSceneId(chapterNumber, sceneNumber));
			}
		}

		private void QueueSceneRelatedAssets(string sceneId)
		{
			var sceneBundlePaths = BundledContentUnpacker.GetSceneEntries(
				new BundledContentUnpacker.SceneLoadConfig(sceneId, true, true));

			var prologuePath = PrologueRoot.GetPrologueBundlePath(sceneId);
			foreach (var path in sceneBundlePaths)
			{
				if (path == prologuePath)
				{
					//only preload the prologue if the scene isn't played
					if (!sceneService.HasPlayedScene(sceneId))
					{
						// The callback runs with the loaded request, and character bundles are
						// queued only after the prologue map has been read.
						Func<LoadRequest, IEnumerator> queueCharacters = request => QueuePrologueCharacters(request, prologuePath);
						assetsPreloader.QueueLoad(path, queueCharacters);
					}
					continue;
				}

				assetsPreloader.QueueLoad(path);
			}
		}

		private IEnumerator QueuePrologueCharacters(LoadRequest request, string prologuePath)
		{
			var characters = new List<string>();
			yield return LoadCharacters(request, prologuePath, characters);

			foreach (var character in characters)
			{
				assetsPreloader.QueueLoad(PrologueRoot.GetCharacterBundlePath(character));
			}
		}

		public static IEnumerator LoadCharacters(LoadRequest request, string prologuePath, List<string> characters)
		{
			// Stays null if getting the bundle or starting the load throws. The exception is
			// logged, and only the unload below runs.
			AssetBundleRequest prologueMapRequest = null;

			try
			{
				var assetBundle = request.GetAssetBundle(prologuePath);
				prologueMapRequest = assetBundle.LoadAssetAsync<TextAsset>("map.json");
			}
			catch (Exception e)
			{
				// ignore errors, the prologue is optional
				PPAdapters.Logs.Get<PreloadChapters>().Warn("Preloading characters failed with exception", e);
			}

			if (prologueMapRequest != null)
			{
				yield return prologueMapRequest;

				var map = PPAdapters.Json.ToObject<PrologueMap>(((TextAsset)prologueMapRequest.asset).text);
				// Null or empty names are dropped, and names already in the list are not added
				// again.
				characters.AddRangeElementsIfNotAlreadyPresent(map.chars.Where(c => !c.IsNullOrEmpty()));
			}

			// Runs on every path, after the map has been read when there is one.
			request.Unload(true);
		}
	}
}
