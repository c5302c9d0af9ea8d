/*
 * Maps the integer currency ids to lowercase names and back, using two dictionaries that must list
 * the same pairs. The direct lookups throw KeyNotFoundException on an unknown key, so callers with
 * unchecked input should test ValidCurrencyId first.
 */
using System.Collections.Generic;

namespace PearlsPeril.GameState
{
  public static class CurrencyId
  {
    public const int COINS = 0;
    public const int CASH = 1;
    public const int BADGES = 2;
    public const int PRESTIGE = 3;
    public const int ENERGY = 4;

    const string COINS_NAME = "coins";
    const string CASH_NAME = "cash";
    const string BADGES_NAME = "badges";
    const string PRESTIGE_NAME = "prestige";
    const string ENERGY_NAME = "energy";

    static readonly
      Dictionary<int, string>
      mapIntToName =
        new Dictionary<int, string>
        {
          {COINS, COINS_NAME},
          {CASH, CASH_NAME},
          {BADGES, BADGES_NAME},
          {PRESTIGE, PRESTIGE_NAME},
          {ENERGY, ENERGY_NAME},
        };

    /// <summary>
    /// Reverse of mapIntToName; when adding a currency, add it to both maps, or the two directions
    /// will disagree.
    /// </summary>
    static Dictionary<string, int>
      mapNameToId =
        new Dictionary<string, int>
        {
          {COINS_NAME, COINS},
          {CASH_NAME, CASH},
          {BADGES_NAME, BADGES},
          {PRESTIGE_NAME, PRESTIGE},
          {ENERGY_NAME, ENERGY},
        };

    public static string IdToName(int id)
    {
      return mapIntToName[id];
    }

    public static int NameToId(string name)
    {
      return mapNameToId[name];
    }

    public static bool ValidCurrencyId(int type)
    {
      return mapIntToName.ContainsKey(type);
    }

    public static bool ValidCurrencyId(string type)
    {
      // The null and empty guard comes first because Dictionary.ContainsKey throws on a null key.
      return string.IsNullOrEmpty(type) == false && mapNameToId.ContainsKey(type);
    }
  }
}
