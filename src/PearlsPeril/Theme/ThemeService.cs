/*
 * Tracks the current theme id, loads the active theme's asset bundle, and serves its sprites to
 * the theme components. The active id comes from the config's currently active entry, falling back
 * to default. ApplyTheme downloads the bundle for that id and device resolution and wraps it in a
 * ThemeBundle. Only then does it set the current theme, which dispatches themeChanged so listeners
 * re-read their sprites. Components gate on IsDefaultTheme and fetch sprites through
 * GetThemeSprite.
 */
namespace PearlsPeril.Theme
{
  using System.Collections;
  using PearlsPeril.Config;
  using PearlsPeril.Shared;
  using UnityEngine;
  using Alsanor.Coroutines;
  using Alsanor.Downloads;
  using Alsanor.MinMVC;
  using Alsanor.Services.ErrorAnalytics;
  using Alsanor.Signals;

  public class ThemeService
  {
    [Inject]
    public IContextFactory context;
    [Inject]
    public IWooroutineRunner wooroutineRunner;
    [Inject]
    public PPDownloadService ppDownloadService;
    [Inject]
    public IFeaturesService featuresService;
    [Inject]
    public IConfigService configService;
    public const string DEFAULT_THEME = "default";

    public string CurrentTheme { 
      get { return currentTheme; }
      private set
      {
        currentTheme = value;
        // Every set dispatches, even when the value is unchanged, such as NeedsThemeChange setting
        // default again.
        themeChanged.Dispatch();
      }
    }
    public bool IsFeatureEnabled { get { return featuresService.IsFeatureEnabled(FeatureType.THEME); } }
    public bool ShouldApplyTheme { get { return IsFeatureEnabled && NeedsThemeChange; } }

    public bool NeedsThemeChange
    {
      get
      {
        var entryKey = GetActiveThemeId();
        // Reading this property has a side effect: when the active id is default, it resets the
        // current theme to default and dispatches themeChanged.
        if (entryKey == DEFAULT_THEME)
        {
          CurrentTheme = DEFAULT_THEME;
        }
        else if (entryKey != CurrentTheme)
        {
          return true;
        }
        return false;
      }
    }

    private ThemeBundle themeBundle;
    private ThemeBundle currentThemeBundle;
    private string currentTheme = DEFAULT_THEME;
    public readonly PPSignal themeChanged = new PPSignal();
    public readonly PPSignal themeFxToogled = new PPSignal();

    public IEnumerator ApplyTheme()
    {
      Coroutine loadRoutine = wooroutineRunner.StartCoroutine(LoadAssetBundle(GetActiveThemeId()));
      yield return loadRoutine;
    }

    private string GetActiveThemeId()
    {
      var themeConfig = configService.Get<ThemeConfig>().GetActiveThemeConfig();
      return (themeConfig == null) ? DEFAULT_THEME : themeConfig.id;
    }

    public bool IsDefaultTheme()
    {
      return CurrentTheme == DEFAULT_THEME;
    }

    [Cleanup]
    public void Cleanup()
    {
      themeChanged.RemoveAllListeners();
    }

    private IEnumerator LoadAssetBundle(string entryKey)
    {
      if (string.IsNullOrEmpty(entryKey))
      {
        Log.Warning("Empty theme asset bundle key provided");
        CurrentTheme = DEFAULT_THEME;
        yield break;
      }
      var loadAssetBundleRoutine = wooroutineRunner.StartWooroutine<ThemeBundle>(LoadRoutine(entryKey));
      yield return loadAssetBundleRoutine;
      themeBundle = loadAssetBundleRoutine.ReturnValue;
      // themeBundle is already assigned inside LoadRoutine; the current theme is set after loading
      // so listeners find the new sprites.
      CurrentTheme = entryKey;

      // The previous wrapper is disposed only after the new one is stored, so sprite lookups
      // switch straight to the new cache.
      if (currentThemeBundle != null)
      {
        UnloadAssetBundle(currentThemeBundle);
        currentThemeBundle = null;
      }
      currentThemeBundle = themeBundle;
    }

    private IEnumerator LoadRoutine(string theme)
    {
      var url = $"themes/{theme}.{PPAdapters.Device.Resolution}";
      LoadRequest request = ppDownloadService.LoadAssets(new[] { url }, true, false, AssetVersionMode.UseServerVersionPrimarily);
      yield return request;
      var loadedAssetBundle = request.GetAssetBundle(url);
      themeBundle = context.Create<ThemeBundle>();
      themeBundle.Init(theme, loadedAssetBundle);
      yield return themeBundle;
    }

    private void UnloadAssetBundle(ThemeBundle bundle)
    {
      if (bundle != null)
      {
        bundle.Dispose();
      }
    }

    public Sprite GetThemeSprite(string spriteId, ThemeType themeType)
    {
      // For example, spriteId "header" with IMAGE becomes "theme-image-header.png" after
      // lowercasing; null is returned before any bundle has loaded.
      var fileName = $"THEME-{themeType}-{spriteId}.png";
      return themeBundle == null ? null : themeBundle.GetSprite(fileName.ToLowerInvariant());
    }
  }
}
