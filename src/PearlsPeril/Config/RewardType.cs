/*
 * Lists the reward currencies with fixed values: ENERGY 0, COINS 1 and CASH 2.
 */
namespace PearlsPeril.Config
{
    public enum RewardType
    {
        ENERGY = 0,
        COINS = 1,
        CASH = 2
    }
}
