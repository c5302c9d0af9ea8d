/*
 * Takes items in by string id, with remote storage off by default, and places then removes an
 * IsoItem.
 */
namespace PearlsPeril.Island.Inventory
{
	public interface IRewardablesInventory
	{
		void Add(string isoItemId, bool shouldStoreRemotely = false);
		void PlaceAndRemove(IsoItem isoItem);
	}
}
