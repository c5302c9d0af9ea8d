/*
 * Lists resource kinds with fixed values; 4 is not used, so BoosterToken is 5. A second class
 * holds a string id constant for a rewardable iso item.
 */
namespace PearlsPeril.GameState
{
    public enum ResourceType
    {
        Currency = 0,
        Material = 1,
        IsoItem = 2,
        CollectionItem = 3,
        BoosterToken = 5
    }

    public static class RewardableIsoItems
    {
        public const string ARTEMIS_MONUMENT = "262";
    }
}
