/*
 * Shows a Facebook user's picture in a table cell. Initialize stores the user and starts a
 * coroutine that shows the preloader, loads the image through the FacebookUserPicture found among
 * the children by the user's id, and then removes the preloader. Each call starts a new load.
 */
using System.Collections;
using PearlsPeril.AdventureClubs.Shared;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.UI;

namespace PearlsPeril.AdventureClubs.Components
{
	public class AdventureClubsMemberItemPictureView : ATableViewDataCell
	{
		#region Editor

		[SerializeField] private AdventureClubsPreloader preloader;

		#endregion

		#region Private

		private FBUser fbUser;

		#endregion

		#region Public Methods
		public void Initialize(FBUser fbUser)
		{
			this.fbUser = fbUser;
			StartCoroutine(ShowPicture());
		}
		#endregion

		#region Coroutines

		private IEnumerator ShowPicture()
		{
			preloader.Show();
			FacebookUserPicture fbUserPicture = GetComponentInChildren<FacebookUserPicture>();

			yield return fbUserPicture.LoadUserImage(fbUser.id);

			preloader.Remove();
		}

		#endregion
	}
}
