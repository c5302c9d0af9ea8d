/*
 * Enumerates the options offered on a member's chat message; Delete is the only value.
 */
namespace PearlsPeril.AdventureClubs.Chat
{
	public enum MemberMessageOption
	{
		Delete
	}
}
