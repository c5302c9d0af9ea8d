/*
 * Lists achievement stages, with the same three values as MissionStatus.
 */
namespace PearlsPeril.Shared
{
    public enum PPAchievementStatus
    {
        INCOMPLETE,
        COMPLETE,
        CLAIMED
    }
}
