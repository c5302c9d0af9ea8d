/*
 * Holds one response: a family string, a user string, and notification entries keyed by string.
 */
using System.Collections.Generic;

namespace PearlsPeril.AdventureClubs
{
	public class AdventureClubsRequestResponseData
	{
		public string family;
		public string user;
		public Dictionary<string, AdventureClubsRequestResponseNotificationData> notifications;
	}
}
