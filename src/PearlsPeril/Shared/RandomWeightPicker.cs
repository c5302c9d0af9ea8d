/*
 * Chooses items or indexes at random in proportion to integer weights. It walks a running sum
 * until that sum exceeds a random roll.
 */
using System.Collections.Generic;
using System.Linq;

namespace PearlsPeril.Shared {

    public class RandomWeightPicker
    {
        private List<IRandomItem> items;

        public RandomWeightPicker(List<IRandomItem> items)
        {
            this.items = items;
        }

        public IRandomItem RandomItem()
        {
            // Example: weights 2, 3, 5 give a total of 10. A roll of 4 is not below 2 but is below
            // 5, so the second item is returned.
            int totalWeight = items.Select(i => i.Weight).Sum();
            
            int randomIndex = 0;
            IRandomItem item = null;
            
            double rollOfTen = PPAdapters.Random.Next(totalWeight);
            double runningSum = 0;

            for (randomIndex = 0; randomIndex < items.Count; randomIndex++)
            {
                item = items[randomIndex];
                runningSum += item.Weight;
                if (rollOfTen < runningSum)
                {
                    return item;
                }
            }
            return null;
        }

        public static int RandomIndex(int[] weights)
        {
            // The total is fixed at 100, so the weights act as percentages; rolls at or beyond
            // their sum return -1.
            int totalWeight = 100;
            
            int randomIndex = 0;
            
            double rollOfTen = PPAdapters.Random.Next(totalWeight);
            double runningSum = 0;

            for (randomIndex = 0; randomIndex < weights.Length; randomIndex++)
            {
                runningSum += weights[randomIndex];
                if (rollOfTen < runningSum)
                {
                    return randomIndex;
                }
            }
            return -1;
        }
    }
}
