/*
 * Replaces a UI image's sprite with the current theme's sprite named after the image's object, on
 * enable, on theme change, or when ChangeImage is called. Nothing happens under the default theme
 * or without an assigned image.
 */
namespace PearlsPeril.Theme
{
  using PearlsPeril.Shared;
  using UnityEngine;
  using UnityEngine.UI;
  using Alsanor.MinMVC;

  public class ThemeImage : ContextBehaviour
  {
    [Inject]
    public ThemeService themeService;

    [SerializeField]
    private Image image;

    void Awake()
    {
      Context.Inject(this);
      themeService.themeChanged.AddListener(ApplyTheme);
    }

    void OnEnable()
    {
      ApplyTheme();
    }

    void OnDestroy()
    {
      themeService.themeChanged.RemoveListener(ApplyTheme);
    }

    public void ChangeImage() { ApplyTheme(); }

    private void ApplyTheme()
    {
      if (themeService.IsDefaultTheme() || !image)
      {
        return;
      }
      var imageName = image.name;
      Sprite sprite = themeService.GetThemeSprite(imageName, ThemeType.IMAGE);
      image.SetSprite(sprite);
    }
  }
}
