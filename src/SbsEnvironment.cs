/*
 * Selects one of three build environments and derives the per-environment settings from it. The
 * current environment is kept as an id string, read lazily through SbsEnvironmentId and saved
 * again whenever it is set. Every Current property looks up its value in a table keyed by the
 * environment that this id maps to. Each table must hold all three environments, and the two id
 * maps must mirror each other.
 */
using System.Collections.Generic;

public static class SbsEnvironment
{
  public const string ID_CI = "cxsam3qmvijodc5hu6669mi4";
  public const string ID_STAGING = "rxj3v3rndorrwniuzc894zsn";
  public const string ID_PRODUCTION = "oiph8dfso2o24bkc5pn6jqn3";

  public enum Environment
  {
    CI,
    STAGING,
    PRODUCTION
  }

  /// <summary>
  /// mapIdToEnv below is its inverse, and both refer to the same id constants, so changing a
  /// constant updates both maps.
  /// </summary>
  private static readonly Dictionary<Environment, string> mapEnvToId = new Dictionary<Environment, string>
  {
    {Environment.CI, ID_CI}, {Environment.STAGING, ID_STAGING}, {Environment.PRODUCTION, ID_PRODUCTION}
  };
  private static readonly Dictionary<string, Environment> mapIdToEnv = new Dictionary<string, Environment>
  {
    {ID_CI, Environment.CI}, {ID_STAGING, Environment.STAGING}, {ID_PRODUCTION, Environment.PRODUCTION}
  };

  private static readonly Dictionary<Environment, string> mapEnvToBundleIdentifer =
    new Dictionary<Environment, string>
    {
      {Environment.CI, "com.example.pearlsperil.ci"},
      {Environment.STAGING, "com.example.pearlsperil.staging"},
      {Environment.PRODUCTION, "com.example.pearlsperil"}
    };

  private static readonly Dictionary<Environment, string> mapEnvToFbNamespace =
    new Dictionary<Environment, string>
    {
      {Environment.CI, "game_nine_ci"},
      {Environment.STAGING, "game_nine_staging"},
      {Environment.PRODUCTION, "pearls-peril"}
    };

  private static readonly Dictionary<Environment, string> mapEnvToBackendServer =
    new Dictionary<Environment, string>
    {
      {Environment.CI, "https://ci-android.backend.example"},
      {Environment.STAGING, "https://staging-android.backend.example"},
      {Environment.PRODUCTION, "https://live.backend.example"}
    };

  private static readonly Dictionary<Environment, string> mapEnvToStorePublicKey =
    new Dictionary<Environment, string>
    {
      {
        Environment.CI,
        "YOUR_GOOGLE_PLAY_PUBLIC_KEY_CI"
      },
      {
        Environment.STAGING,
        "YOUR_GOOGLE_PLAY_PUBLIC_KEY_STAGING"
      },
      {
        Environment.PRODUCTION,
        "YOUR_GOOGLE_PLAY_PUBLIC_KEY_PRODUCTION"
      }
    };

  private static readonly Dictionary<Environment, string> mapEnvToTrackingEndpoint =
    new Dictionary<Environment, string>
    {
      {Environment.CI, "test.tracking.example/w"},
      {Environment.STAGING, "test.tracking.example/w"},
      {Environment.PRODUCTION, "live.tracking.example/w"}
    };

  private static readonly Dictionary<Environment, string> mapAndroidRatingUrls =
    new Dictionary<Environment, string>
    {
      { Environment.CI, "https://play.google.com/store/apps/details?id={0}" },
      { Environment.STAGING, "https://play.google.com/store/apps/details?id={0}" },
      { Environment.PRODUCTION, "https://play.google.com/store/apps/details?id={0}" }
    };

  /// <summary>
  /// Null or empty means the id has not been loaded yet, and CurrentId then reads the saved one.
  /// </summary>
  private static string _currentId;

  /// <summary>
  /// The setter stores the value and saves it through SbsEnvironmentId.CreateAndSave, so the choice
  /// persists for later loads.
  /// </summary>
  public static string CurrentId
  {
    get
    {
      if (string.IsNullOrEmpty(_currentId))
      {
        _currentId = SbsEnvironmentId.Load().id;
      }
      return _currentId;
    }
    private set
    {
      _currentId = value;
      SbsEnvironmentId.CreateAndSave(CurrentId);
    }
  }

  /// <summary>
  /// An id missing from mapIdToEnv makes the getter throw KeyNotFoundException. Setting STAGING
  /// stores ID_STAGING and saves it.
  /// </summary>
  public static Environment CurrentEnvironment
  {
    get { return mapIdToEnv[CurrentId]; }
    set { CurrentId = mapEnvToId[value]; }
  }

  public static string CurrentBundleIdentifier { get { return mapEnvToBundleIdentifer[CurrentEnvironment]; } }

  public static string CurrentFbAppNamespace { get { return mapEnvToFbNamespace[CurrentEnvironment]; } }

  public static string CurrentBackendServer { get { return mapEnvToBackendServer[CurrentEnvironment]; } }

  public static string CurrentTrackingEndpoint { get { return mapEnvToTrackingEndpoint[CurrentEnvironment]; } }

  /// <summary>
  /// The current bundle identifier fills the {0} placeholder.
  /// </summary>
  public static string CurrentAndroidRatingUrl {
    get { return string.Format(mapAndroidRatingUrls[CurrentEnvironment], CurrentBundleIdentifier); }
  }

  public static string CurrentStorePublicKey { get { return mapEnvToStorePublicKey[CurrentEnvironment]; } }
}
