/*
 * Holds one weighted random reward and exposes its weight field as the IRandomItem Weight
 * property.
 */
using PearlsPeril.Shared;

namespace PearlsPeril.Config
{
    public class DailyPuzzleRandomRewardEntry : IRandomItem
    {
        public string type;
        public int amount;
        public int weight;

        public int Weight
        {
            get { return weight; }
        }
    }
}
