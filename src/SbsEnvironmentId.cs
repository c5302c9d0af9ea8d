/*
 * Decides which Sbs environment id is active: Load returns a value saved in PlayerPrefs when there
 * is one and otherwise derives it from the EnvironmentConfig resource, while CreateAndSave writes
 * a chosen id that every later Load then returns.
 */
using UnityEngine;

public class SbsEnvironmentId
{
  private const string KEY = "SbsEnvironmentId";

  public string id;

  public static SbsEnvironmentId Load()
  {
    // Until an id is saved, the build's own settings name the environment.
    var config = PearlsPeril.Shared.PPAdapters.Resources.Load<PearlsPeril.Environment.EnvironmentConfig>("EnvironmentConfig");
    // Production is tested first, so a config flagged both production and CI gets ID_PRODUCTION;
    // only when neither flag is set does it fall to ID_STAGING.
    string buildId = config.IsProduction ? SbsEnvironment.ID_PRODUCTION : config.IsCI ? SbsEnvironment.ID_CI : SbsEnvironment.ID_STAGING;
    return new SbsEnvironmentId { id = PlayerPrefs.GetString(KEY, buildId) };
  }

  public static SbsEnvironmentId CreateAndSave(string id)
  {
    PlayerPrefs.SetString(KEY, id);
    PlayerPrefs.Save();
    return new SbsEnvironmentId { id = id };
  }
}
