/*
 * Ranks buyer segments from NonSpender at 0 to VIP at 3 with fixed values.
 */
namespace PearlsPeril.GameState
{
    public enum BuyerSegment {
        NonSpender=0,
        Buyer=1,
        BigSpender=2,
        VIP=3
    }
}
