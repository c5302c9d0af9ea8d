/*
 * Swaps a world sprite for the current theme's version, named after the chosen feature type, on
 * enable and on every theme change. Under the default theme, or without a renderer, the sprite is
 * left as it is, so a previously themed sprite stays in place.
 */
namespace PearlsPeril.Theme
{
  using PearlsPeril.Shared;
  using UnityEngine;
  using Alsanor.MinMVC;

  [RequireComponent(typeof(SpriteRenderer))]
  public class ThemeFeatureIso : ContextBehaviour
  {
    [Inject]
    public ThemeService themeService;

    [SerializeField] private FeatureIsoItem featureIsoItem;
    [SerializeField] private SpriteRenderer spriteRenderer;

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

    private void ApplyTheme()
    {
      if (themeService.IsDefaultTheme() || !spriteRenderer)
      {
        return;
      }
      var imageName = GetImageName(featureIsoItem.isoType);
      // For example, Tournament looks up "THEME-ISO-tournament.png", which the service lowercases;
      // a null result clears the sprite.
      Sprite sprite = themeService.GetThemeSprite(imageName, ThemeType.ISO);
      spriteRenderer.sprite = sprite;
    }

    private string GetImageName(FeatureIsoItem.IsoType isoType)
    {
      return isoType.ToString().ToLowerInvariant();
    }

  }
}
