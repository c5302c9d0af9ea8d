/*
 * Plays the selected sound effect each time the attached button is clicked, unless the button is
 * muted or the entry's name is "-- None --". The click listener lives only while the component is
 * enabled, and the AudioController is looked up from the context on each click.
 */
using UnityEngine;
using UnityEngine.UI;
using PearlsPeril.Shared;

namespace Shared.Audio {
    [RequireComponent(typeof(Button))]
    public class AudioButton : ContextBehaviour, IEditorDescription {
        [SerializeField, HideInInspector]
        public AudioEntry selectedSfx;

        private Button button;
        private bool isMuted;

        public string GetEditorDescription() {
            return this.selectedSfx.fileName;
        }

        public void ChangeSelectedSfx(string audioFileName) {
            this.selectedSfx = AudioSystemHelper.GetAudioEntry(audioFileName);
        }

        public void MuteAudioButton(bool shouldMute) {
            this.isMuted = shouldMute;
        }

        private void Awake() {
            // Cached here so OnEnable can use it; RequireComponent keeps a Button present.
            button = GetComponent<Button>();
        }
        private void OnEnable() {
            button.onClick.AddListener(PlaySound);
        }

        private void OnDisable() {
            // Removing on disable stops repeated enables from stacking duplicate listeners.
            button.onClick.RemoveListener(PlaySound);
        }
        private void PlaySound() {
            if (this.selectedSfx.name != "-- None --" && !this.isMuted) {
                var audioController = Context.Get<AudioController>(null);
                // With no controller in the context, the click plays nothing.
                if (audioController != null) {
                    audioController.PlaySFX(this.selectedSfx.fileName, false, 1f, 1f);
                }
            }
        }
    }
}
