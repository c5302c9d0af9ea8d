/*
 * Lists the adventure club tabs, with None as the last value.
 */
namespace PearlsPeril.AdventureClubs.Components
{
	public enum AdventureClubTabType
	{
		JoinClub,
		NewClubLocked,
		Community,
		MyClub,
		Quest,
		Chat,
		NewClub,
		None
	}
}
