/*
 * Shows sound-effect and music on/off buttons backed by saved player prefs. Each click flips the
 * stored flag through a save, redraws that button's sprite from the saved data, and tells the
 * audio controller to toggle the matching volume. Listeners are added once in Awake, and both
 * sprites are set from the prefs at that point.
 */
using PearlsPeril.GameState;
using PearlsPeril.Localization;
using PearlsPeril.Login;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;
using Shared.Audio;

namespace PearlsPeril.Island
{
    public class SettingsSoundAndMusicView : ContextBehaviour
    {
        [SerializeField] private Button sfxButton;
        [SerializeField] private Image sfxButtonImage;
        [SerializeField] private Sprite sfxButtonOff;
        [SerializeField] private Sprite sfxButtonOn;

        [SerializeField] private Button musicButton;
        [SerializeField] private Image musicButtonImage;
        [SerializeField] private Sprite musicButtonOff;
        [SerializeField] private Sprite musicButtonOn;

        /// <summary>
        /// Both flags are read from and written to this service's Data.settings.
        /// </summary>
        [Inject] public IPlayerPrefsService playerPrefsService;

        [HideInInspector]
        [Inject] public AudioController audioController;

        private void Awake()
        {
            Context.Inject(this);
            SetupAudioButtons();
        }

        private void SetupAudioButtons()
        {
            sfxButton.onClick.AddListener(ToggleSfx);
            musicButton.onClick.AddListener(ToggleMusic);
            SetupSfxButtonState();
            SetupMusicButtonState();
        }

        private void ToggleSfx()
        {
            // The flag is flipped inside the save callback, so the new value is stored before the
            // sprite is refreshed from Data below.
            playerPrefsService.Save(data =>
            {
                data.settings.sfxOn = !data.settings.sfxOn;
            });

            SetupSfxButtonState();

            // The audio controller receives no value, only a toggle request. The stored flag and
            // the actual volume stay in step only because both flip once per click.
            audioController.ToggleSfxVolume();
        }

        /// <summary>
        /// Reads the current flag from the saved prefs rather than from a cached copy, then picks
        /// the on or off sprite.
        /// </summary>
        private void SetupSfxButtonState()
        {
            var s = playerPrefsService.Data.settings;
            var sprite = s.sfxOn ? sfxButtonOn : sfxButtonOff;
            sfxButtonImage.SetSprite(sprite);
        }

        private void ToggleMusic()
        {
            // Same order as ToggleSfx: save the flipped flag, redraw, then toggle the music
            // volume.
            playerPrefsService.Save(data =>
            {
                data.settings.musicOn = !data.settings.musicOn;
            });

            SetupMusicButtonState();

            audioController.ToggleMusicVolume();
        }

        private void SetupMusicButtonState()
        {
            var s = playerPrefsService.Data.settings;
            var sprite = s.musicOn ? musicButtonOn : musicButtonOff;
            musicButtonImage.SetSprite(sprite);
        }
    }
}
