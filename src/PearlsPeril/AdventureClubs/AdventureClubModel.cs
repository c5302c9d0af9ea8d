/*
 * Holds the client-side state of one adventure club, filled in piece by piece from different
 * server responses. Each Update overload copies only the fields its response carries and leaves
 * the others unchanged. The show response rebuilds the member list, keeps only members that have
 * an entry in the given user dictionary, and sets the member count from the filtered list. Members
 * compare by UID alone, which lets expulsion find the same member in both the mutual-friends list
 * and the members list.
 */
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.Backend;
using PearlsPeril.GameState;
using PearlsPeril.Shared;

namespace PearlsPeril.AdventureClubs
{
	public class AdventureClubModel
	{
		/// <summary>
		/// Position of this club in the most recent index response, as passed in by the caller.
		/// </summary>
		public int SortingOrder { get; private set; }
		public int ClubId { get; private set; }
		public string Name { get; private set; }
		public string CrestId { get; private set; }
		public int Activity { get; private set; }
		public int CurrentMembers { get; private set; }
		public int MaxMembers { get; private set; }
		public MembershipType MembershipMode { get; private set; }
		public int CompletedChallenges { get; private set; }
		public int ClubCreatedAt { get; private set; }
		public bool PreQuest { get; private set; }
		public string Description { get; private set; }
		public string Language { get; private set; }
		public string HeadId { get; private set; }
		public int CurrentQuestScore { get; private set; }
		public int CompletedQuests { get; private set; }
		public int OverallContribution { get; private set; }
		public List<AdventureClubMemberModel> MutualFriends { get; private set; }
		public List<AdventureClubMemberModel> Members { get; private set; }

		public void Update(AdventureClubsStartResponseData data)
		{
			ClubId = data.ClubId;
			ClubCreatedAt = data.club_created_at;
			PreQuest = data.prequest;
		}
		
		public void Update(AdventureClubsJoinRequestResponseData data)
		{
			ClubId = data.MyClubId;
			MembershipMode = MembershipType.FromString(data.membership_mode);
		}
		
		/// <summary>
		/// Index responses carry only summary fields. Description, members and quest values keep
		/// whatever an earlier show response set.
		/// </summary>
		public void Update(AdventureClubIndexResponseData data, int order)
		{
			SortingOrder = order;
			ClubId = data.club_id;
			Name = data.name;
			CrestId = data.crest_id;
			Activity = data.activity;
			CurrentMembers = data.current_members;
			MaxMembers = data.max_members;
			MembershipMode = MembershipType.FromString(data.membership_mode);
			CompletedChallenges = data.completed_challenges;
		}

		public void Update(AdventureClubShowResponseData data, Dictionary<string,FBUser> facebookUsers)
		{
			ClubId = data.club_id;
			Name = data.name;
			CrestId = data.crest_id;
			MembershipMode = MembershipType.FromString(data.membership_mode);
			Description = data.description;
			MaxMembers = data.max_members;
			Language = data.language;
			HeadId = data.head_id;
			Activity = data.activity;
			CurrentQuestScore = data.current_challenge_score;
			CompletedQuests = data.completed_challenges;
			OverallContribution = data.overall_contribution;


			// The list is replaced rather than merged, so members missing from this response
			// disappear.
			Members = new List<AdventureClubMemberModel> ();
			foreach (var member in data.members)
			{
				// Members without an entry in facebookUsers are left out entirely.
				if (facebookUsers.ContainsKey (member.Key))
				{
					// HeadId was assigned above from this same response, so IsHead matches it.
					var clubMember = new AdventureClubMemberModel
					{
						UID = member.Key,
						CreatedAt = member.Value.created_at,
						Badges = member.Value.badges,
						IsHead = (member.Key == HeadId),
						FBUser = facebookUsers[member.Key],
					};

					Members.Add (clubMember);
				}
			}

			// The count comes from the filtered list. For example, 5 members in the response with
			// 4 matching users gives 4.
			CurrentMembers = Members.Count;
			// Members are sorted by CreatedAt ascending. OrderBy is stable, so ties keep the
			// response order.
			Members = Members.OrderBy (member=>member.CreatedAt).ToList ();
		}

		public void Update(List<AdventureClubMemberModel> mutualFriends)
		{
			// The caller's list is stored by reference, so removals in MarkMemberAsExpelled also
			// change that list.
			MutualFriends = mutualFriends;
		}

		public void MarkMemberAsExpelled(AdventureClubMemberModel member)
		{
			// Precondition: both MutualFriends and Members must already be set, because they are
			// used without a null check.
			var mutualMembersRemoved = MutualFriends.RemoveAll(obj => obj.Equals(member));
			mutualMembersRemoved += Members.RemoveAll(obj => obj.Equals(member));

			// CurrentMembers drops by one whenever the member was found in either list. A member
			// found in both lists still lowers it by only one.
			if (mutualMembersRemoved > 0)
			{
				CurrentMembers--;
			}
		}
	}

	public class AdventureClubMemberModel : System.IEquatable<AdventureClubMemberModel>
	{
		public string UID { get; set; }
		public int CreatedAt { get; set; }
		public int Badges { get; set; }
		public FBUser FBUser { get; set; }
		public bool IsHead { get; set; }

		/// <summary>
		/// Equality depends only on UID, so models built from different responses for the same user
		/// compare equal. RemoveAll in MarkMemberAsExpelled relies on this match.
		/// </summary>
		public bool Equals (AdventureClubMemberModel other)
		{
			return UID == other.UID;
		}
	}
}
