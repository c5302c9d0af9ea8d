/*
 * Shows a theme effects on/off button, but only while a theme other than the default is active.
 * The button starts hidden in Start and is shown and wired only when a non-default theme is
 * active. Each click flips the saved themeFxOn flag, dispatches the theme service's toggled signal
 * and redraws the sprite from the cached settings object.
 */
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.MinMVC;

namespace PearlsPeril.Theme
{
    public class SettingsThemeFXView : ContextBehaviour
    {
        [SerializeField] private Button fxButton;
        [SerializeField] private Image fxButtonImage;
        [SerializeField] private Sprite fxButtonOff;
        [SerializeField] private Sprite fxButtonOn;
        
        [Inject] public IPlayerPrefsService playerPrefsService;
        [Inject] public ThemeService themeService;

        /// <summary>
        /// Cached from playerPrefsService.Data.settings in Start, and read by SetupFxButtonState on
        /// every redraw.
        /// </summary>
        private SettingsData settings;
        
        private void Awake()
        {
            Context.Inject(this);
        }
        
        private void Start()
        {
            // Hidden first, so the default theme leaves the button off whatever its state in the
            // scene.
            fxButton.gameObject.SetActive(false);

            settings = playerPrefsService.Data.settings;
            
            if (!themeService.IsDefaultTheme())
            {
                SetupButton();
            }
        }
        
        private void SetupButton()
        {
            fxButton.gameObject.SetActive(true);
            
            fxButton.onClick.AddListener(ToogleFx);
            SetupFxButtonState();
        }
        
        private void ToogleFx()
        {
            playerPrefsService.Save(data =>
            {
                data.settings.themeFxOn = !data.settings.themeFxOn;
            });
            // Dispatched after the save, so anything listening runs once the new flag is stored.
            themeService.themeFxToogled.Dispatch();
                
            SetupFxButtonState();
        }
        
        private void SetupFxButtonState()
        {
            var sprite = settings.themeFxOn ? fxButtonOn : fxButtonOff;
            fxButtonImage.SetSprite(sprite);
        }
    }
}
