/*
 * Estimates when a refill notification should fire: one refill cycle per missing point, counted
 * from now.
 */
using System;
namespace PearlsPeril.GameState
{
    public class EnergyRefillCalculator
    {
        private int currentEnergy;
        private int maxEnergy;
        private int refillCycle;
        private int chaptersUnlocked;

        public EnergyRefillCalculator(int currentEnergy, int maxEnergy, int chaptersUnlocked, int refillCylce)
        {
            this.currentEnergy = currentEnergy;
            this.maxEnergy = maxEnergy;
            this.chaptersUnlocked = chaptersUnlocked;
            this.refillCycle = refillCylce;
        }

        public DateTime FiresAt()
        {
            var limit = maxEnergy;
            // Players with under four chapters unlocked who are below half energy are counted only
            // up to half. For example, max 20, energy 4 and cycle 300 give limit 10 and 1800
            // seconds.
            if (chaptersUnlocked < 4 && currentEnergy < (maxEnergy / 2))
            {
                limit = maxEnergy / 2;
            }

            int timeToNextRefill = refillCycle * (limit - currentEnergy);
            return DateTime.UtcNow.AddSeconds(timeToNextRefill);
        }
    }
}
