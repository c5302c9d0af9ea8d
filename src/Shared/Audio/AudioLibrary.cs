using PearlsPeril.Shared;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Alsanor.MinMVC;

namespace Shared.Audio {
	/// <summary>
	/// Each audio script should have one library as it is responsible for pre-loading listed audio clips and ensure each of them are registered in the audio controller to be played
	/// </summary>
	public class AudioLibrary : ContextBehaviour {
		[SerializeField, HideInInspector] List<AudioEntry> musicList;
		[SerializeField, HideInInspector] List<AudioEntry> sfxList;

		public List<AudioEntry> MusicList { get { return musicList; } }
		public List<AudioEntry> SfxList { get { return sfxList; } }

		[HideInInspector, Inject]
		public AudioController audioController;
		int uid;

		[SerializeField] bool cleanOnDestroy = true;

		IEnumerator Start() {
			Context.Inject(this);

			// Loading runs only once per instance, guarded by uid being unset.
			if (uid == 0) {
				// Instances sharing a GameObject name and type get the same uid and can remove
				// each other's clips.
				uid = AudioSystemHelper.GetUID(this);
				yield return StartCoroutine(audioController.LoadAudio(musicList, AudioGroup.Music, uid));
				yield return StartCoroutine(audioController.LoadAudio(sfxList, AudioGroup.SFX, uid));
			}
		}

		void TryRemoveAudioList(List<AudioEntry> audioList) {
			if (audioList == null) return;
			foreach (AudioEntry audioEntry in audioList) {
				//possibly the instance victim of premature OnDestroy() invokation
				if (audioController) {
					audioController.RemoveAudio(audioEntry.fileName, uid);
				}
			}
		}

		void OnDestroy() {
			if (cleanOnDestroy) {
				TryRemoveAudioList(musicList);
				TryRemoveAudioList(sfxList);
			}
		}
	}
}
