/*
 * Lists time units from day down to millisecond.
 */
namespace PearlsPeril.Shared
{
    public enum TimeSpanField
    {
        Day,
        Hour,
        Minute,
        Second,
        Millisecond,
    }
}
