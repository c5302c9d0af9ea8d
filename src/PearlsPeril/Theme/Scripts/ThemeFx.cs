/*
 * Enables or disables the sibling theme object from the player's theme-effects setting, on every
 * enable and whenever the theme service signals a toggle. Injection runs in Awake so the services
 * exist before OnEnable reads them.
 */
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using Alsanor.MinMVC;
using UnityEngine;

namespace PearlsPeril.Theme.Scripts
{
  [RequireComponent(typeof(ThemeObject))]
  public class ThemeFx : ContextBehaviour
  {
    [Inject] public IPlayerPrefsService playerPrefsService;
    [Inject] public ThemeService themeService;

    [SerializeField] private ThemeObject themeObject;

    void Awake()
    {
      Context.Inject(this);
    }

    void Start()
    {
      themeService.themeFxToogled.AddListener(SetupThemeFx);
    }

    void OnDestroy()
    {
      themeService.themeFxToogled.RemoveListener(SetupThemeFx);
    }

    void OnEnable()
    {
      SetupThemeFx();
    }

    void SetupThemeFx()
    {
      SettingsData settingsData = playerPrefsService.Data.settings;
      themeObject.enabled = settingsData.themeFxOn;
    }
  }
}
