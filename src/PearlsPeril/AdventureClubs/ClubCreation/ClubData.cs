/*
 * Bundles a club's name, description, crest id and membership type as one mutable struct, copied
 * on assignment.
 */
namespace PearlsPeril.AdventureClubs.ClubCreation
{
	public struct ClubData
	{
		public string Name;

		public string Description;

		public string CrestId;

		public MembershipType MembershipType;
	}
}
