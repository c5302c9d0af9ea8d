/*
 * Holds a coin amount for one reward entry, set through the constructor.
 */
namespace PearlsPeril.Backend
{
    public class HOSceneFinishDataRewardEntry
    {
        public int coins;

        public HOSceneFinishDataRewardEntry(int coins)
        {
            this.coins = coins;
        }
    }
}
