/*
 * Holds three energy settings: default refill, maximum energy and the viral cap.
 */
namespace PearlsPeril.Config
{
	public class EnergyConfig  
	{
		public int default_energy_refill;
		public int max_energy;
		public int viral_cap;
	}
}
