/*
 * Holds the configured timed themes under one key and returns the first entry whose start-to-end
 * window contains the current UTC time, or null when none does.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Shared;

namespace PearlsPeril.Config
{
  public class ThemeConfig : Dictionary<string, List<ThemeConfigEntry>>
  {
    private const string DICT_KEY = "themes";

    List<ThemeConfigEntry> Entries => ContainsKey(DICT_KEY) ? this[DICT_KEY] : new List<ThemeConfigEntry>();

    public ThemeConfigEntry GetActiveThemeConfig()
    {
      return Entries.FirstOrDefault(t => t.IsActive);
    }
  }
  
  public class ThemeConfigEntry
  {
    public string id;
    public DateTime start;
    public DateTime end;

    public bool IsActive
    {
      get
      {
        var now = PPAdapters.Time.UtcNow;
        // Both bounds are exclusive, so a theme is inactive at exactly its start or end instant.
        return now > start && now < end;
      }
    }

  }
}
