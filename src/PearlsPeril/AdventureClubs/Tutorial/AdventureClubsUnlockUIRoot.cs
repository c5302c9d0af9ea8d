/*
 * Popup root that closes itself on the back button; the listener is added in OnEnable and removed
 * in OnDisable, so it responds only while the popup is enabled.
 */
using PearlsPeril.AdventureClubs.Chat;
using PearlsPeril.AdventureClubs.Community;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Signals;

namespace PearlsPeril.AdventureClubs.Tutorial
{
	public class AdventureClubsUnlockUIRoot : ABaseSceneRoot
	{
		protected override void OnEnable()
		{
			onBackButtonSignal.AddListener(ClosePopup);
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			onBackButtonSignal.RemoveListener(ClosePopup);
			base.OnDisable();
		}

		private void ClosePopup()
		{
			CloseView();
		}
	}
}
