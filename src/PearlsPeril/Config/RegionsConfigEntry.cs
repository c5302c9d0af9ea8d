/*
 * Holds one region's grid position, unlock value, coin and material amounts, and disabled flag.
 */
namespace PearlsPeril.Config {
    public class RegionsConfigEntry {
        public int x;
        public int y;
        public int unlock;
        public int coins;
        public int materials;
        public bool disabled;
    }
}
