/*
 * Lists the two hint kinds, Manual at 0 and Automated at 1, which IHintsService takes in its
 * cooldown lookups.
 */
namespace PearlsPeril.Config
{
    public enum HintType
    {
        Manual = 0,
        Automated = 1
    }
}
