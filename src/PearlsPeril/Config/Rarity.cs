/*
 * Lists rarity levels from common at 0 to rare at 2, with lower-case member names.
 */
namespace PearlsPeril.Config
{
    public enum Rarity
    {
        common = 0,
        uncommon = 1,
        rare = 2
    }
}
