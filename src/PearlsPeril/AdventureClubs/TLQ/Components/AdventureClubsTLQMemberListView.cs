/*
 * Club member list: every Show sets the crest and the player's own contribution. The member
 * pictures are built only the first time or when a rebuild is asked for. They are kept in
 * memberPictures so that a rebuild can destroy the old ones before creating new ones.
 */
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.AdventureClubs.Components;
using PearlsPeril.Backend;
using PearlsPeril.GameState;
using TMPro;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.AdventureClubs.TLQ.Components
{
	public class AdventureClubsTLQMemberListView : AdventureClubsTLQBaseComponentView
	{
		[Inject]
		public IPlayerPrefsService playerPrefsService;

		[SerializeField]
		private AdventureClubsCrestView crestView;

		[SerializeField]
		private AdventureClubsMemberItemPictureView memberPicturePrefab;

		[SerializeField]
		private Transform memberContainer;

		[SerializeField]
		private TextMeshProUGUI playerContributionLabel;

		private readonly List<AdventureClubsMemberItemPictureView> memberPictures = new List<AdventureClubsMemberItemPictureView>();

		public void Show(Dictionary<string, AdventureClubsTlqMember> members, string crestId, bool rebuild = false)
		{
			Show();
			crestView.SetCrest(crestId);

			// The player is the member whose id equals the stored auth user id; with no match, the
			// contribution label keeps its previous text.
			AdventureClubsTlqMember player = members.Values.FirstOrDefault(member => member.MemberId == playerPrefsService.Auth.userId);
			if (player != null)
			{
				UpdatePlayerContribution(player);
			}

			// Once pictures exist, calls without rebuild keep the old list, so changed members or
			// a changed order show only with rebuild set.
			if (memberPictures.Count > 0 && !rebuild)
			{
				return;
			}

			foreach (AdventureClubsMemberItemPictureView picture in memberPictures)
			{
				Destroy(picture.gameObject);
			}
			memberPictures.Clear();

			// Members without an FBUser get no picture, and the rest are placed highest
			// contribution first.
			foreach (AdventureClubsTlqMember member in members.Values.Where(member => member.FBUser != null).OrderByDescending(member => member.contribution))
			{
				AdventureClubsMemberItemPictureView picture = Instantiate(memberPicturePrefab, memberContainer, false);
				picture.gameObject.SetActive(true);
				picture.Initialize(member.FBUser);
				memberPictures.Add(picture);
			}
		}

		public void UpdatePlayerContribution(AdventureClubsTlqMember member)
		{
			playerContributionLabel.text = member.contribution.ToString();
		}
	}
}
