using PearlsPeril.GameState;
using PearlsPeril.Logging;
using PearlsPeril.Shared;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Audio;
using Alsanor.MinMVC;

namespace Shared.Audio {
	/// <summary>
	/// Keeps pooled audio sources as inactive child objects; a source counts as free exactly when
	/// its GameObject is inactive.
	/// </summary>
	public class AudioController : MonoBehaviour {
		private const int MUSIC_POOL_SIZE = 3;
		private const float NORMAL_DB_OUTPUT = 0f;
		private const float MUTE_DB_OUTPUT = -80f;
		private const string SFX_AS_BASE_NAME = "SFX AS";
		private const string MUSIC_AS_BASE_NAME = "MUSIC AS";

		[Inject] public PPDownloadService ppDownloadService;
		[Inject] public IPlayerPrefsService playerPrefs;
		[Inject] public ILog log;

		public AudioMixer mixer;
		public AudioMixerGroup masterGroup;
		public AudioMixerGroup musicGroup;
		public AudioMixerGroup sfxGroup;
		public AudioMixerGroup voiceGroup;
		public bool keepAlive;
		/// <summary>
		/// Defaults to the music pool size, so three effect sources exist before any effect is
		/// played.
		/// </summary>
		public int initialSfxPoolSize = MUSIC_POOL_SIZE;
		public float crossFadeDuration = 1f;

		HashSet<AudioSource> musicAudioSources = new HashSet<AudioSource>();
		HashSet<AudioSource> sfxAudioSources = new HashSet<AudioSource>();

		// This is something I added to control a special case when we pre-load the clips (managerUid > 0)
		// It is supposed to make sure the clip is not loaded again if an AudioScript asks for it
		struct ClipEntry {
			public int managerUid;
			public AudioClip clip;
		}
		/// <summary>
		/// Keyed by clip name; the first registration wins and later AddAudio calls with the same
		/// name are ignored.
		/// </summary>
		Dictionary<string, ClipEntry> audioClipsDict = new Dictionary<string, ClipEntry>();

		class AudioGroupState {
			public string name;
			public bool volumeOn;
			public Coroutine volumeFadeRoutine;
		}
		Dictionary<string, AudioGroupState> audioGroupStates = new Dictionary<string, AudioGroupState>();

		/// <summary>
		/// Toggling flips the in-memory state, so it only runs where saved settings disagree with
		/// what the mixer reports; a zero duration applies the change on the next frame.
		/// </summary>
		public void Init() {
			//check playerprefs for existing mute values that are inconsistent with current mixer values
			//un-mute if need be
			var data = playerPrefs.Data;
			var settings = data.settings;

			var sfxOn = settings.sfxOn;
			if (sfxOn != IsOn(AudioGroup.SFX))
				ToggleSfxVolume(0f);

			var musicOn = settings.musicOn;
			if (musicOn != IsOn(AudioGroup.Music))
				ToggleMusicVolume(0f);
		}

		/// <summary>
		/// Mutes master first so nothing is audible while sources are stopped and returned to the
		/// pool.
		/// </summary>
		public void Reset() {
			mixer.SetFloat(AudioGroup.Master.ToString(), MUTE_DB_OUTPUT);
			foreach (AudioSource sfxAudioSource in sfxAudioSources) {
				ResetAudioSourceAndStop(sfxAudioSource);
			}
			foreach (AudioSource musicAS in musicAudioSources) {
				ResetAudioSourceAndStop(musicAS);
			}
		}

		private void Start() { }

		void OnEnable() {
			// Clearing the master parameter hands it back to the mixer snapshot, undoing the mute
			// set in Reset.
			mixer.ClearFloat(AudioGroup.Master.ToString());
		}

		void OnDisable() {
			Reset();
		}

		void Awake() {
			if (keepAlive) {
				DontDestroyOnLoad(this.gameObject);
			}

			// Group states must exist before Init or IsOn runs, since GetAudioGroupState returns
			// null for unknown names.
			CreateAudioGroupStates();
			CreateInitialMusicAudioSources(MUSIC_POOL_SIZE);
			CreateInitialSfxAudioSources(initialSfxPoolSize);
		}

		void CreateInitialMusicAudioSources(int amount) {
			for (int i = 0; i < amount; i++) {
				CreateAndAddMusicAudioSource();
			}
		}

		void CreateInitialSfxAudioSources(int amount) {
			for (int i = 0; i < amount; i++) {
				CreateAndAddSfxAudioSource();
			}
		}

		AudioSource CreateAndAddMusicAudioSource() {
			return CreateAndAddAudioSource(MUSIC_AS_BASE_NAME, musicAudioSources);
		}

		AudioSource CreateAndAddSfxAudioSource() {
			return CreateAndAddAudioSource(SFX_AS_BASE_NAME, sfxAudioSources);
		}

		AudioSource CreateAndAddAudioSource(string baseName, HashSet<AudioSource> audioSourceSet) {
			var audioSourceName = baseName;
			var go = new GameObject(audioSourceName);
			go.transform.SetParent(this.transform);
			AudioSource audioSource = go.AddComponent<AudioSource>();

			audioSourceSet.Add(audioSource);

			audioSource.playOnAwake = false;

			// Starts inactive so the pool lookups treat the new source as free.
			go.SetActive(false);

			return audioSource;
		}

		void CreateAudioGroupStates() {
			//find all the audio mixer groups
			AudioMixerGroup[] groups = mixer.FindMatchingGroups("/");
			foreach (AudioMixerGroup group in groups) {
				// create a state for each audio mixer group
				CreateAndAddAudioGroupState(group.name);
			}
		}

		AudioGroupState CreateAndAddAudioGroupState(string groupName) {
			//create group state
			var newAudioGroupState = new AudioGroupState();
			newAudioGroupState.name = groupName;
			float returnDBValue;
			mixer.GetFloat(groupName, out returnDBValue);
			// Any level above the -80 dB mute floor counts as on, including partly faded levels.
			newAudioGroupState.volumeOn = returnDBValue > MUTE_DB_OUTPUT;
			audioGroupStates[groupName] = newAudioGroupState;
			return newAudioGroupState;
		}
		#region Pre-Load Clip
		/// <summary>
		/// Use this method with caution. It is supposed to be used with the AudioDataLoader
		/// IMPORTANT: The audio name is a key in a dictionary and cannot contain any reserved character, use the file name without "."
		/// E.G Do not use "my_audio.ogg" as audio name, use "my_audio"
		/// </summary>
		public bool AddAudio(string audioClipName, AudioClip audioClip, int uid = 0) {
			if (!audioClipsDict.ContainsKey(audioClipName)) {
				audioClipsDict[audioClipName] = new ClipEntry {
					managerUid = uid,
					clip = audioClip
				};
				return true;
			}
			return false;
		}

		/// <summary>
		/// Make sure the audio has been registered before calling this method
		/// </summary>
		public bool RemoveAudio(AudioClip audioClip, int uid = 0) {
			return RemoveAudio(audioClip.name, uid);
		}

		/// <summary>
		/// Make sure the audio has been registered before calling this method
		/// </summary>
		public bool RemoveAudio(string clipName, int uid = 0) {
			// Only the registering owner, matched by uid, can remove a clip; uid 0 entries are
			// removable only with uid 0.
			if (!clipName.IsNullOrEmpty() && audioClipsDict.ContainsKey(clipName)) {
				if (audioClipsDict[clipName].managerUid == uid) {
					audioClipsDict.Remove(clipName);
					return true;
				}
			}
			return false;
		}

		public bool HasAudioClipRegistered(string clipName) {
			return audioClipsDict.ContainsKey(clipName);
		}

		public void ClearAudioLibrary() {
			audioClipsDict.Clear();
		}
		#endregion

		public AudioClip PlaySFX(string audioName, bool duck = false, float pitch = 1.0f, float volume = 1.0f) {
			AudioClip clip = FindAudioClip(audioName);

			if (clip != null) {
				// Ducked effects go to the voice group instead of the effects group.
				AudioMixerGroup audioMixerGroup = duck ? voiceGroup : sfxGroup;
				AudioSource availableAS = GetAvailableSFXAudioSource();
				SetupAudioSourceAndPlay(audioMixerGroup, availableAS, clip, false, pitch, volume);

				// Polls every frame and returns the source to the pool once its clip ends.
				StartCoroutine(ReleaseSfxAudioSourceOnFinishedPlaying(availableAS));
			}

			return clip;
		}

		IEnumerator ReleaseSfxAudioSourceOnFinishedPlaying(AudioSource audioSource) {
			while (audioSource.isPlaying) {
				yield return null;
			}
			ResetAudioSourceAndStop(audioSource);
		}

		AudioSource GetAvailableSFXAudioSource() {
			foreach (AudioSource audioSource in sfxAudioSources) {
				//retrieve as that isn't active
				if (!audioSource.isActiveAndEnabled) {
					return audioSource;
				}
			}

			//assuming no free AS was found, create new one
			return CreateAndAddSfxAudioSource();
		}

		/// <summary>
		/// Returns the clip even when it is already playing and no cross-fade starts.
		/// </summary>
		public AudioClip PlayMusic(string audioName, float pitch = 1.0f, float volume = 1.0f, bool forcePlay = false) {
			AudioClip clip = FindAudioClip(audioName);
			if (clip != null) {
				AudioSource availableAS = null;
				var playingAsSet = new HashSet<AudioSource>();

				foreach (AudioSource audioSource in musicAudioSources) {
					//retrieve the first as that is not active
					if (!audioSource.isActiveAndEnabled && availableAS == null) {
						availableAS = audioSource;
					}

					else if (audioSource.isPlaying) {
						playingAsSet.Add(audioSource);
					}

					//stop the music if it is not playing and an audio clip is set
					else if (audioSource.clip != null) {
						ResetAudioSourceAndStop(audioSource);
					}
				}

				if (!forcePlay && IsClipPlaying(playingAsSet, audioName)) {
					return clip;
				}

				//if no free music ASs have been found, create a new one to allow for cross fade
				if (availableAS == null) {
					availableAS = CreateAndAddMusicAudioSource();
					Debug.LogWarning("Creating an extra Audio Source for Music. You might be trying to switch music clips too fast. Try to reduce the cross fade duration.");
				}

				StartCoroutine(CrossFadeMusic(clip, playingAsSet, availableAS, pitch, volume));
			}

			return clip;
		}

		public void StopMusic() {
			foreach (AudioSource musicAS in musicAudioSources) {
				musicAS.Stop();
			}
		}

		IEnumerator CrossFadeMusic(AudioClip audioClip, HashSet<AudioSource> playingAsSet, AudioSource availableAS, float pitch = 1.0f, float volume = 1.0f) {
			// Fade in available audio source
			if (availableAS != null) {
				// Starts at volume 0, the NORMAL_DB_OUTPUT value reused here as a linear volume,
				// then fades up to the requested volume.
				SetupAudioSourceAndPlay(musicGroup, availableAS, audioClip, true, pitch, NORMAL_DB_OUTPUT);
				StartCoroutine(FadeAudioSourceVolume(availableAS, NORMAL_DB_OUTPUT, volume, crossFadeDuration));
			}

			//fade out playing music
			foreach (AudioSource playingAS in playingAsSet) {
				// Fades out from each source's current volume.
				StartCoroutine(FadeAudioSourceVolume(playingAS, playingAS.volume, 0f, crossFadeDuration));
			}

			yield return new WaitForSeconds(crossFadeDuration);

			//stop playing audio sources
			foreach (AudioSource playingAs in playingAsSet) {
				ResetAudioSourceAndStop(playingAs);
			}
		}

		public void ToggleMasterVolume(float fadeDuration = 0f) {
			ToggleGroupVolume(AudioGroup.Master, fadeDuration);
		}

		public void ToggleSfxVolume(float fadeDuration = 0f) {
			// Effects and voice share one setting, so both groups flip together.
			ToggleGroupVolume(AudioGroup.SFX, fadeDuration);
			ToggleGroupVolume(AudioGroup.Voice, fadeDuration);
		}

		public void ToggleMusicVolume(float fadeDuration = 0f) {
			ToggleGroupVolume(AudioGroup.Music, fadeDuration);
		}

		public bool IsOn(AudioGroup group) {
			var groupState = GetAudioGroupState(group.ToString());
			return groupState.volumeOn;
		}

		public void ToggleGroupVolume(AudioGroup audioGroup, float fadeDuration = 0f) {
			var groupName = audioGroup.ToString();
			float returnDBValue;
			mixer.GetFloat(groupName, out returnDBValue);

			var groupState = GetAudioGroupState(groupName);
			// Stops any running fade so two coroutines never write the same mixer parameter.
			KillGroupVolumeFadeRoutine(groupName);

			if (groupState.volumeOn) {
				groupState.volumeOn = false;
				// Fades from the current mixer level, so a toggle mid-fade continues from where
				// that fade stopped.
				groupState.volumeFadeRoutine = StartCoroutine(FadeAudioGroupVolume(groupName, returnDBValue, MUTE_DB_OUTPUT, fadeDuration));
			} else {
				groupState.volumeOn = true;
				groupState.volumeFadeRoutine = StartCoroutine(FadeAudioGroupVolume(groupName, returnDBValue, NORMAL_DB_OUTPUT, fadeDuration));
			}
		}

		AudioClip FindAudioClip(string audioName) {
			if (!audioClipsDict.ContainsKey(audioName)) {
				log.Warn("Audio not found: " + audioName);
				return null;
			} else {
				return audioClipsDict[audioName].clip;
			}
		}

		void SetupAudioSourceAndPlay(AudioMixerGroup mixerGroup, AudioSource audioSource, AudioClip audioClip, bool loop = false, float pitch = 1.0f, float volume = 1.0f) {
			if (audioSource) {
				audioSource.outputAudioMixerGroup = mixerGroup;
				audioSource.loop = loop;
				audioSource.volume = volume;
				audioSource.pitch = pitch;
				audioSource.clip = audioClip;
				audioSource.gameObject.SetActive(true);
				audioSource.Play();
			}
		}

		void ResetAudioSourceAndStop(AudioSource audioSource) {
			if (audioSource) {
				audioSource.Stop();
				audioSource.clip = null;
				audioSource.pitch = 1f;
				audioSource.volume = 1f;
				audioSource.outputAudioMixerGroup = null;
				audioSource.gameObject.SetActive(false);
			}
		}

		AudioGroupState GetAudioGroupState(string groupName) {
			if (audioGroupStates.ContainsKey(groupName)) {
				return audioGroupStates[groupName];
			} else {
				log.Error("Audio Group State not found! Make sure all audio groups have equivalent names in the AudioGroup enum.");
				return null;
			}
		}

		void KillGroupVolumeFadeRoutine(string groupName) {
			if (audioGroupStates.ContainsKey(groupName) && audioGroupStates[groupName].volumeFadeRoutine != null) {
				StopCoroutine(audioGroupStates[groupName].volumeFadeRoutine);
				audioGroupStates[groupName].volumeFadeRoutine = null;
			}
		}

		/// <summary>
		/// A zero duration makes the step infinite, so the loop ends after one frame and the volume
		/// lands on end.
		/// </summary>
		IEnumerator FadeAudioSourceVolume(AudioSource audioSource, float start, float end, float duration) {
			var t = 0f;
			while (t < 1) {
				audioSource.volume = Mathf.Lerp(start, end, t);
				t += Time.deltaTime / duration;
				yield return null;
			}
			audioSource.volume = end;
		}

		IEnumerator FadeAudioGroupVolume(string groupName, float start, float end, float duration) {
			var t = 0f;
			while (t < 1) {
				mixer.SetFloat(groupName, Mathf.Lerp(start, end, t));
				t += Time.deltaTime / duration;
				yield return null;
			}
			mixer.SetFloat(groupName, end);
		}
		/// <summary>
		/// This method must be called before starting a new coroutine with the new requested clip
		/// </summary>
		bool IsClipPlaying(HashSet<AudioSource> playingAudioSources, string clipName) {
			// Matches on clip.name, which the loader sets to the registration key.
			return playingAudioSources.Any(aSource => aSource.clip.name == clipName);
		}
	}
}
