/*
 * Fills one member panel: the badge count goes into the mastery label, the Facebook first name
 * into the name label, and the member's picture load is started on the picture view.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using PearlsPeril.Shared;

namespace PearlsPeril.AdventureClubs.Components
{
	public class AdventureClubsMemberPanel : ContextBehaviour
	{
		#region Editor

		[SerializeField] private TextMeshProUGUI masteryLabel;
		[SerializeField] private Text nameLabel;
		[SerializeField] private AdventureClubsMemberItemPictureView picture;

		#endregion

		#region Public Methods

		public void Setup(AdventureClubMemberModel member)
		{
			masteryLabel.text = member.Badges.ToString();
			nameLabel.text = member.FBUser.first_name;
			picture.Initialize(member.FBUser);
		}
		#endregion
	}
}
