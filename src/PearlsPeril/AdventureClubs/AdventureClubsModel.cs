/*
 * Keeps the local player's club id and a cache of club models keyed by club id, and updates both
 * from each kind of server response. Each Update overload first sets MyClubId, then fetches or
 * creates the matching club and forwards the response to that club's own Update. The index
 * response also drops cached clubs that the server no longer lists. A MyClubId of zero means the
 * player has no club.
 */
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Backend;
using PearlsPeril.GameState;
using PearlsPeril.Shared;

namespace PearlsPeril.AdventureClubs
{
	public class AdventureClubsModel
	{
		public int MyClubId { get; set; }
		public Dictionary<string,int> CurrentQuestRewards { get; private set; }
		private Dictionary<int,AdventureClubModel> clubs = new Dictionary<int, AdventureClubModel>();
		public Dictionary<int, AdventureClubModel> Clubs { get { return clubs; } set { clubs = value; } }
		
		public bool HasClub
		{
			// Zero is the no-club value. LeaveCurrentClub sets it, and the start and show updates
			// skip creating a club when they see it.
			get { return MyClubId != 0; }
		}

		public AdventureClubModel MyClubOtherwiseNull()
		{
			return HasClub ? GetClub(MyClubId) : null;
		}
		
		public AdventureClubModel GetClub(int clubId)
		{
			AdventureClubModel club;
			// An unknown id gives null rather than an exception, because TryGetValue leaves the
			// out value at its default.
			Clubs.TryGetValue(clubId, out club);
			return club;
		}
		
		private AdventureClubModel GetOrCreateClub(int clubId)
		{
			var club = GetClub(clubId) ?? new AdventureClubModel();
			// Writing the entry back does nothing new for an existing club and inserts a new one.
			Clubs[clubId] = club;

			return club;
		}
		
		public void Update(AdventureClubsIndexResponseData data)
		{
			MyClubId = data.MyClubId;
			// Stale clubs are removed before the loop, so clubs that remain are updated in place
			// and keep their model objects.
			RemoveClubsNotOnServer(data.clubs.Select(club => club.club_id));
			
			int order = 0;
			foreach(var clubData in data.clubs)
			{
				var club = GetOrCreateClub(clubData.club_id);
				// The order starts at 0 in response order, so the first listed club gets
				// SortingOrder 0.
				club.Update(clubData, order++);
			}
		}

		public void Update(AdventureClubsStartResponseData data)
		{
			MyClubId = data.ClubId;
			CurrentQuestRewards = data.quest_rewards;
			
			if (MyClubId == 0)
			{
				return;
			}
			
			var club = GetOrCreateClub (data.ClubId);
			club.Update (data);
		}

		public void Update(AdventureClubsShowResponseData data, Dictionary<string,FBUser> facebookUsers)
		{
			MyClubId = data.MyClubId;
			
			if (data.club.club_id == 0)
			{
				return;
			}
			
			var club = GetOrCreateClub(data.club.club_id);
			club.Update(data.club, facebookUsers);
		}
		
		public void Update(AdventureClubsJoinRequestResponseData data)
		{
			MyClubId = data.MyClubId;
			
			var club = GetOrCreateClub(data.MyClubId);
			club.Update(data);
		}
		
		private void RemoveClubsNotOnServer(IEnumerable<int> clubsOnServer)
		{
			// Starts from every cached id and strikes out each id the server sent, and the ids
			// left over are removed. For example, cached {1, 2, 3} with server {2, 4} removes 1
			// and 3.
			var listOfClubsToRemove = new List<int> (Clubs.Keys);
			foreach (var clubId in clubsOnServer)
			{
				if(listOfClubsToRemove.Contains (clubId))
				{
					listOfClubsToRemove.Remove (clubId);
				}
			}
			
			Clubs.RemoveAll (listOfClubsToRemove);
		}
		
		public void LeaveCurrentClub()
		{
			// Only the id is cleared, and the club's model stays cached in Clubs.
			MyClubId = 0;
		}
	}
}
