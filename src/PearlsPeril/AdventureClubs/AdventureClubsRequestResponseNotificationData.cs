/*
 * Holds one notification entry with its type string and an integer family id.
 */
namespace PearlsPeril.AdventureClubs
{
	public class AdventureClubsRequestResponseNotificationData
	{
		public string type;
		public int family_id;
	}
}
