/*
 * Fills the display fields of each regular energy config entry from its id, using EnergyManager's
 * PackSize values and icon map.
 */
using System;
using PearlsPeril.Config;

namespace PearlsPeril.GameState
{
    public static class PackConfigEntryParser
    {
        public static void Parse(RegularEnergyConfigEntry[] regularEnergyConfigEntry)
        {
            foreach (var entry in regularEnergyConfigEntry)
            {
                // Known ids take their mapped icon; for example, 10 gives icon 2 and a purpose
                // pack. Unknown ids get the Small icon 1 and are not purpose packs.
                if (Enum.IsDefined(typeof(EnergyManager.PackSize), entry.id))
                {
                    var packSize = (EnergyManager.PackSize)entry.id;
                    entry.iconIndex = EnergyManager.packSizeToIconIndex[packSize];
                    entry.isPurposePack = EnergyManager.EntryIsPurposePack(packSize);
                }
                else
                {
                    entry.iconIndex = EnergyManager.packSizeToIconIndex[EnergyManager.PackSize.Small];
                    entry.isPurposePack = false;
                }
            }
        }
    }
}
