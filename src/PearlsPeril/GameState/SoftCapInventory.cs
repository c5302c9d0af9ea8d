/*
 * Serializable counts for the three short unlimited energy kinds, one field each.
 */
using System;

namespace PearlsPeril.GameState
{
    [Serializable]
    public class SoftCapInventory
    {
        public int unlimited_energy_5;
        public int unlimited_energy_10;
        public int unlimited_energy_15;
    }
}
