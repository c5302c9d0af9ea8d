/*
 * Lists the two graphics quality levels by implicit numbering, Low at 0 and High at 1.
 */
namespace PearlsPeril.GameState
{
    public enum GraphicsQuality
    {
        Low,
        High
    }
}
