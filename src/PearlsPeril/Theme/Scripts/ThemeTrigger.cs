/*
 * On Awake, starts loading the active theme when the theme feature is enabled and the active theme
 * differs from the current one.
 */
namespace PearlsPeril.Theme.Scripts
{
  using PearlsPeril.Shared;
  using Alsanor.MinMVC;

  public class ThemeTrigger : ContextBehaviour
  {
    [Inject]
    public ThemeService themeService;

    void Awake()
    {
      Context.Inject(this);
      if (themeService.ShouldApplyTheme)
        StartCoroutine(themeService.ApplyTheme());
    }
  }
}
