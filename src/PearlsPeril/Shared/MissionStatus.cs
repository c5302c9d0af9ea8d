/*
 * Lists the three mission stages: incomplete, complete and claimed.
 */
namespace PearlsPeril.Shared 
{
    public enum MissionStatus
    {
        INCOMPLETE,
        COMPLETE,
        CLAIMED
    }
}
