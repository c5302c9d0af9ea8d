using UnityEngine;

public class SbsEnvironmentId
{
  private const string KEY = "SbsEnvironmentId";

  public string id;

  public static SbsEnvironmentId Load()
  {
    return new SbsEnvironmentId { id = PlayerPrefs.GetString(KEY, string.Empty) };
  }

  public static SbsEnvironmentId CreateAndSave(string id)
  {
    PlayerPrefs.SetString(KEY, id);
    PlayerPrefs.Save();
    return new SbsEnvironmentId { id = id };
  }
}
