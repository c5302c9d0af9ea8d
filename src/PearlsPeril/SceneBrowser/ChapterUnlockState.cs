/*
 * Lists the three unlock stages a chapter can be in.
 */
namespace PearlsPeril.SceneBrowser
{
    public enum ChapterUnlockState
    {
        Locked,
        InProgress,
        Unlocked,
    }
}
