/*
 * Plays the selected sound effect through the context's AudioController each time the required
 * Toggle changes value, in either direction.
 */
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace Shared.Audio {
	[RequireComponent(typeof(Toggle))]
	public class AudioToggle : ContextBehaviour, IEditorDescription {
		[HideInInspector, SerializeField]
		public AudioEntry selectedSfx;

		Toggle toggle;

		public string GetEditorDescription() {
			return this.selectedSfx.fileName;
		}

		void Awake() {
			toggle = GetComponent<Toggle>();
			toggle.onValueChanged.AddListener(PlaySound);
		}

		void PlaySound(bool toggleState) {
			// Entries built by GetBlankAudioEntry carry NONE_OPTION as name and no file name, so
			// they play nothing.
			if (selectedSfx.name != AudioSystemHelper.NONE_OPTION) {
				AudioController audioController = Context.Get<AudioController>();
				if (audioController != null) {
					audioController.PlaySFX(selectedSfx.fileName);
				}
			}
		}
	}
}
