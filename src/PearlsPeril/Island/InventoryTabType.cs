/*
 * Enum of inventory tab kinds; None holds the default value zero.
 */
namespace PearlsPeril.Island
{
	public enum InventoryTabType
	{
		None,
		Materials,
		UnlimitedEnergy,
		IsoItems,
		Buildings,
		Rewardables
	}
}
