/*
 * Maps unlimited energy ids to item names and to durations in seconds, and names back to ids,
 * through three separate static tables that must list the same four kinds. Every lookup except
 * Contains throws KeyNotFoundException for an unknown key, so callers with untrusted ids check
 * Contains first.
 */
using System.Collections.Generic;

namespace PearlsPeril.GameState
{
    public static class UnlimitedEnergyId
    {
        public const int UE_60 = 1;
        public const int UE_5 = 2;
        public const int UE_10 = 3;
        public const int UE_15 = 4;

        public static bool Contains(int id)
        {
            return MapIdToName.ContainsKey(id);
        }

        public static string IdToName(int id)
        {
            return MapIdToName[id];
        }

        public static int NameToId(string name)
        {
            // Names are matched case-sensitively, since the dictionary uses the default string
            // comparer.
            return MapNameToId[name];
        }

        public static int EnergyDuration(int id)
        {
            return MapIdToEnergyDuration[id];
        }

        static readonly Dictionary<int, string> MapIdToName = new Dictionary<int, string>
        {
            {UE_60, "unlimited_energy"},
            {UE_5, "unlimited_energy_5"},
            {UE_10, "unlimited_energy_10"},
            {UE_15, "unlimited_energy_15"}
        };

        static readonly Dictionary<string, int> MapNameToId = new Dictionary<string, int>
        {
            {"unlimited_energy", UE_60},
            {"unlimited_energy_5", UE_5},
            {"unlimited_energy_10", UE_10},
            {"unlimited_energy_15", UE_15}
        };

        /// <summary>
        /// Durations are in seconds: UE_60 gives 60*60 = 3600, UE_5 gives 5*60 = 300.
        /// </summary>
        static readonly Dictionary<int, int> MapIdToEnergyDuration = new Dictionary<int, int>
        {
            {UE_60, 60*60},
            {UE_5, 5*60},
            {UE_10, 10*60},
            {UE_15, 15*60}
        };
    }
}
