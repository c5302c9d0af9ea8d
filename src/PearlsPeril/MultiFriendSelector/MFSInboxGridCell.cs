/*
 * Table cell for one inbox request. Init stores the friend and fills the name and message labels,
 * and InitPicture then loads that friend's Facebook picture.
 */
using Alsanor.Coroutines;

using UnityEngine;
using UnityEngine.UI;
using Alsanor.UI;
using TMPro;
using PearlsPeril.Shared;
using PearlsPeril.Backend;

using GameState = PearlsPeril.GameState;

namespace PearlsPeril.MultiFriendSelector
{
	public class MFSInboxGridCell : ATableViewDataCell
	{
		[SerializeField]
		private Text nameLabel;
		[SerializeField]
		private TextMeshProUGUI requestLabel;
		[SerializeField]
		private FacebookUserPicture friendPicture;

		FBUser _friend;

		public virtual void Init (InboxRequest request)
		{
			_friend = request.friend;

			nameLabel.text = _friend.first_name;
			requestLabel.text = request.message;
		}

		/// <summary>
		/// Depends on Init having set _friend, so it is called after Init.
		/// </summary>
		public UnityEngine.Coroutine InitPicture()
		{
			return friendPicture.LoadUserImage (_friend.id);
		}
	}
}
