/*
 * Holds four long object ids (energy, ticket, gift and collection item) for each of the ci,
 * staging, production and feature environments.
 */
namespace PearlsPeril.Config
{
	public class FbObjectIdsConfig  
	{
		public FbObjectIdsEnvironementConfig ci;
		public FbObjectIdsEnvironementConfig staging;
		public FbObjectIdsEnvironementConfig production;
		public FbObjectIdsEnvironementConfig feature;
	}

	public class FbObjectIdsEnvironementConfig
	{
		public long energy;
		public long ticket;
		public long gift;
		public long collection_item;
	}
}
