/*
 * Loads content that ships inside the app for a fixed set of opening scenes: each listed asset
 * that is not cached yet but is served from the bundled directory is loaded and then unloaded
 * straight away. Run starts UnpackRoutine on the shared coroutine runner. The routine builds the
 * scene configs and waits on AddCharacters for each normal scene, which fills a shared character
 * list. Only after that does GetRelativePaths put together the full path list, because it reads
 * those characters. The routine then checks and loads each path in turn.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using PearlsPeril.Island;
using PearlsPeril.GameState;
using PearlsPeril.Journal;
using PearlsPeril.Logging;
using PearlsPeril.Prologue;
using PearlsPeril.Puzzle;
using PearlsPeril.Shared;
using PearlsPeril.SceneBrowser;

using Alsanor.Coroutines;
using Alsanor.Downloads;

namespace PearlsPeril.Bootstrap {
    public abstract class BundledContentUnpacker {

		/// <summary>
		/// Flags for each scene: loadSceneBundle false removes the scene's own bundle from its
		/// paths, and hasPrologueAndJournalPage false skips the prologue, journal and puzzle
		/// entries.
		/// </summary>
		public class SceneLoadConfig
		{
			public string id;
			public bool loadSceneBundle;
			public bool hasPrologueAndJournalPage;

			public SceneLoadConfig(string id, bool loadSceneBundle = true, bool hasPrologueAndJournalPage = true)
			{
				this.id = id;
				this.loadSceneBundle = loadSceneBundle;
				this.hasPrologueAndJournalPage = hasPrologueAndJournalPage;
			}
		}

		/// <summary>
		/// Returns at once, and the caller gets no handle or signal when unpacking finishes.
		/// </summary>
		public static void Run(PPDownloadService ppDownloadService, IsoItemConfigDict isoItemConfig, GameStateData gameData) {
			PPAdapters.Routines.StartCoroutine(UnpackRoutine(ppDownloadService, isoItemConfig, gameData));
		}


		private static IEnumerator UnpackRoutine(PPDownloadService ppDownloadService, IsoItemConfigDict isoItemConfig, GameStateData gameData) {

			// "00-00-06" has both flags off, so only its non-scene-bundle loader paths are kept,
			// and no characters are collected for it.
			List<SceneLoadConfig> scenes = new List<SceneLoadConfig>().AddElements(
				new SceneLoadConfig("00-00-06", false, false)
			);

			List<string> characters = new List<string>();

			string[] normalScenes = new string[3] {
				"01-01-01",
				"01-01-02",
				"01-01-03"
			};

			foreach (string scene in normalScenes)
			{
				scenes.Add(new SceneLoadConfig(scene));
				// Scenes are handled one after another, so the characters list grows in scene
				// order; duplicates are not removed.
				yield return PPAdapters.Routines.StartCoroutine(AddCharacters(scene, ppDownloadService, characters));
			}

			List<string> paths = GetRelativePaths(scenes, characters, gameData, isoItemConfig);

			foreach (string path in paths) {
				var cacheStatus = ppDownloadService.GetDownloadStatus(path);
				yield return cacheStatus;

				// Assets that are already cached, or whose source does not start with the bundled
				// prefix, are skipped; the rest are loaded and then unloaded at once.
				if (!cacheStatus.ReturnValue.isCached && cacheStatus.ReturnValue.loadFromUrl.StartsWith(SBSManifestProvider.prefixedBundledDirectory)) {
					var request = ppDownloadService.LoadAssets(path.YieldOnItem());
					yield return request;
					request.Unload();
				}
			}
		}

		private static IEnumerator AddCharacters(string sceneId, PPDownloadService ppDownloadService, List<string> characters)
		{
			string prologueRelativePath = PrologueRoot.GetPrologueBundlePath(sceneId);
			var cacheStatus = ppDownloadService.GetDownloadStatus(prologueRelativePath);
			yield return cacheStatus;

			// Unlike the unpack loop, this uses OR: the prologue is opened if it is cached or
			// bundled, because LoadCharacters needs the loaded request.
			if (cacheStatus.ReturnValue.isCached || cacheStatus.ReturnValue.loadFromUrl.StartsWith(SBSManifestProvider.prefixedBundledDirectory)) {
				var request = ppDownloadService.LoadAssets(prologueRelativePath.YieldOnItem());
				yield return request;

				// A failed load adds no characters for this scene and ends quietly.
				if (!request.IsFailed)
				{
					// individual characters that should be preloaded
					IEnumerator setCharactersEnumerator = PreloadChapters.LoadCharacters(request, prologueRelativePath, characters);
					// Stepping the inner enumerator by hand passes each of its yields through this
					// coroutine instead of starting a new one.
					while (setCharactersEnumerator.MoveNext())
					{
						yield return setCharactersEnumerator.Current;
					}
				}
			}
		}

		/// <summary>
		/// Path order: localization, intro cliffhanger video, each scene's entries, character
		/// bundles, island items, scene browser bundle 1, music. Duplicates are kept, so a path may
		/// be checked twice.
		/// </summary>
		public static List<string> GetRelativePaths(List<SceneLoadConfig> scenes, List<string> characters, GameStateData gameData, IsoItemConfigDict isoItemConfig) {

			List<string> relativePaths = new List<string>();

			relativePaths.Add("locale/general.localization");
			relativePaths.Add(GameSceneLoader.CliffhangerVideo("00-00-00"));

			foreach (var sceneConfig in scenes) {
				relativePaths.AddRange(GetSceneEntries(sceneConfig));
			}

			relativePaths.AddRange(characters.Select(PrologueRoot.GetCharacterBundlePath));
			relativePaths.AddRange(GetIsoItemEntries(gameData, isoItemConfig));
			relativePaths.Add(SceneBrowserLoader.GetBundleRelativePath(1));
			relativePaths.AddRange(GetSoundFiles());

			return relativePaths;
		}

		private static IEnumerable<string> GetIsoItemEntries(GameStateData gameData, IsoItemConfigDict isoItemConfig) {
			return IsoLoaderService.GetAllBundlesToLoad(gameData, isoItemConfig, gameData.building_inventory);
		}

		public static IEnumerable<string> GetSceneEntries(SceneLoadConfig config) {
			IEnumerable<string> paths = GameSceneLoader.GetRelativePaths(config.id, SceneService.IsAdventureScene(config.id));
			if(config.hasPrologueAndJournalPage) {
				paths = paths
					.Concat(PrologueRoot.GetPrologueBundlePath(config.id).YieldOnItem())
					.Concat(JournalRoot.BundleRelativePath(config.id).YieldOnItem());

				// A journal puzzle is added only for adventure scenes that also have a prologue
				// and journal.
				if(SceneService.IsAdventureScene(config.id)) {
					paths = paths.Concat(PuzzleLoader.JournalPuzzlePath(config.id).YieldOnItem());
				}
			}

			if(!config.loadSceneBundle) {
				// Runs after the additions above, so only the scene's own bundle is dropped.
				paths = paths.Where(u => u != GameSceneLoader.SceneBundle(config.id));
			}

			return paths;
		}

		/// <summary>
		/// Fixed music tracks that are unpacked along with the scenes.
		/// </summary>
		private static IEnumerable<string> GetSoundFiles() {
			return new string[]
			{ 
				"audio/music/calm2.mp3",
				"audio/music/calm3.mp3",
				"audio/music/energetic3.mp3",
				"audio/music/epic_cinematic_intro.mp3",
				"audio/music/island1.mp3",
				"audio/music/mysterious1.mp3",
				"audio/music/salon_ingame.mp3",
			};
		}
	}
}
