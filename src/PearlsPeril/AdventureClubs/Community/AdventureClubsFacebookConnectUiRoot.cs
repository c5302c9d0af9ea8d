/*
 * Root of the Facebook-connect popup scene. Its listeners are added in OnEnable and removed in
 * OnDisable, before the base calls, so they exist only while the popup is enabled. The back button
 * closes the view, and the connect button blocks interaction on the clubs UI root when that root
 * is present.
 */
using UnityEngine;
using UnityEngine.UI;
using Alsanor.UnityFramework;

namespace PearlsPeril.AdventureClubs.Community
{
	public class AdventureClubsFacebookConnectUIRoot : ABaseSceneRoot
	{
		#region Editor

		[SerializeField] private Button fbConnectButton;

		#endregion

		#region Monobehaviour Methods

		protected override void OnEnable()
		{
			onBackButtonSignal.AddListener(ClosePopup);
			fbConnectButton.onClick.AddListener(HandleOnClickConnect);

			base.OnEnable();
		}

		protected override void OnDisable()
		{
			onBackButtonSignal.RemoveListener(ClosePopup);
			fbConnectButton.onClick.RemoveListener(HandleOnClickConnect);

			base.OnDisable();
		}
		#endregion

		#region Methods
		private void ClosePopup()
		{
			CloseView();
		}

		/// <summary>
		/// Only blocks the clubs UI. Nothing in this class unblocks it again.
		/// </summary>
		private void HandleOnClickConnect()
		{
			var root = sceneManager.Get<AdventureClubsUIRoot>();

			if (root != null)
			{
				root.BlockInteraction(true);
			}
		}

		#endregion
	}
}
