using PearlsPeril.Environment;
using PearlsPeril.Shared;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Alsanor.Core.Utilities;
using Alsanor.Downloads;
using Alsanor.Lambda.Control.Concurrent;

namespace Shared.Audio {
	public static class AudioControllerExtensions {
		const string MUSIC_PATH = "audio/music/";
		const string SFX_PATH = "audio/sfx/";

		// Load all assets in a list of AudioEntries
		public static IEnumerator LoadAudio(this AudioController audioController, List<AudioEntry> libraryAudioList, AudioGroup audioGroup, int uid = 0) {
			//Get path
			string path = audioGroup == AudioGroup.Music ? MUSIC_PATH : SFX_PATH;

			//Get AudioClips that are not pre loaded
			var audioEntries = libraryAudioList.Where(audioEntry => !audioController.HasAudioClipRegistered(audioEntry.fileName));
			// Materialized once so the registration filter is not re-evaluated after clips are
			// added.
			var audioEntriesArray = audioEntries as AudioEntry[] ?? audioEntries.ToArray();

			//Return if there are no clips to load
			if (audioEntriesArray.IsNullOrEmptyEnumerable()) {
				yield break;
			}

			//Skip audio loading for WebGL in the editor
			if (Application.isEditor && PlatformHelper.targetPlatform == RuntimePlatform.WebGLPlayer) {
				yield break;
			}

			//Build loadUrls
			List<LoadUrl> loadUrls = new List<LoadUrl>(audioEntriesArray.Length);
			foreach (AudioEntry audioEntry in audioEntriesArray) {
				var relativePath = path + audioEntry.fileName;
				var loadUrl = new AudioLoadUrl(relativePath, audioGroup);
				loadUrls.Add(loadUrl);
			}

			// Load assets
			bool cacheData = !EnvironmentConfig.IsRunningWebGL();
			LoadRequest request = audioController.ppDownloadService.LoadAssets(loadUrls, cacheData: cacheData, forceReload: false, versionMode: AssetVersionMode.UseBundledVersionPrimarily);
			yield return request;

			// Check audio assets were loaded
			if (request.IsFailed) {
				// A single failure stops this coroutine for good; later clips are not registered.
				yield return request.Failures.First().wooroutine.DispatchExceptionAndYieldForever(ex => { Async.DispatchException(ex); });
			}

			// Extract audios from request
			foreach (LoadUrl loadUrl in loadUrls) {
				var audio = request.GetAudioClip(loadUrl.relativePath);

				if (audio != null) {
					// Strips the folder prefix, e.g. "audio/sfx/pop" gives "pop", the key PlaySFX
					// looks up.
					var audioId = loadUrl.relativePath.Substring(path.Length); // removed the path
					// Add audio to quick audio dictionary
					//Valid as AudioLoaders only contain Audio Keys without file extensions
					audio.name = audioId;
					// Clips already registered under another uid are kept, since AddAudio ignores
					// duplicates.
					audioController.AddAudio(audioId, audio, uid);
				}
			}
		}
	}
}
