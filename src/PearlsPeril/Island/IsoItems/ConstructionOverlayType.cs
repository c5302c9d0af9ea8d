/*
 * Three overlay kinds; Construction, listed first, is the default value zero.
 */
namespace PearlsPeril.Island.IsoItems
{
	public enum ConstructionOverlayType
	{
		Construction,
		WaitingForConstruction,
		Upgrade
	}
}
