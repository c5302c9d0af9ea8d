/*
 * Registers every inspector-assigned clip with the injected AudioController on Start, keyed by
 * clip name plus ".mp3", so a clip named "Splash" is stored as "Splash.mp3".
 */
using System.Collections.Generic;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.MinMVC;

namespace Shared.Audio
{
    public class AudioClipLibrary : ContextBehaviour
    {
        const string AUDIO_FILE_EXTENSION = ".mp3";

        [SerializeField]
		private List<AudioClip> sfxAudioClips;

		[HideInInspector]
		[Inject]
		public AudioController audioController;

		void Start()
		{
			// Injection must run before the loop, because audioController is only filled in by it.
			Context.Inject(this);
			AddSfxClipsToController();
		}

		private void AddSfxClipsToController()
		{
			foreach (var clip in sfxAudioClips)
			{
				var key = clip.name + AUDIO_FILE_EXTENSION;
				audioController.AddAudio(key, clip);
			}
		}
    }
}
