/*
 * Bit flags, one per notification kind; for example Buildings | Events is 2 | 64 = 66. All is ~0,
 * which sets every bit.
 */
using System;

namespace PearlsPeril.Shared
{
    [Flags]
    public enum NotificationOption
    {
        None = 0,
        DailyPuzzle = 1 << 0,
        Buildings = 1 << 1,
        EnergyRefill = 1 << 2,
        EnergyUnlimited = 1 << 3,
        Tournament = 1 << 4,        
        Collections = 1 << 5,
        Events = 1 << 6,
        Retention = 1 << 7,
        All = ~0
    }
}
