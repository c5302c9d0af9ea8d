/*
 * Holds the list of visit rewards; GetRandomItem picks one with a probability proportional to its
 * prob weight.
 */
using PearlsPeril.Shared;

namespace PearlsPeril.Config {
    public class VisitRewardConfig : System.Collections.Generic.List<VisitRewardEntry> {
        public VisitRewardEntry GetRandomItem() {
            // The list is handed to the picker as IRandomItem, and the result is cast back.
            var randomWeightPicker = new RandomWeightPicker(System.Linq.Enumerable.ToList(System.Linq.Enumerable.Cast<IRandomItem>(this)));
            return (VisitRewardEntry)randomWeightPicker.RandomItem();
        }
    }

    public class VisitRewardEntry : IRandomItem {
        public string type;
        public int amount;
        public int prob;

        public int Weight {
            get {
                return prob;
            }
        }
    }
}
