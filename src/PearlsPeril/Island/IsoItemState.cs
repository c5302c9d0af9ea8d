/*
 * Explicit values start at 2, so default(IsoItemState), which is zero, matches no named member.
 */
namespace PearlsPeril.Island
{
	public enum IsoItemState
	{
		UnderConstruction = 2,
		ConstructionComplete = 3,
		Default = 4,
		Upgrading = 5,
		UpgradeComplete = 6
	}
}
