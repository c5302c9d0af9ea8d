/*
 * Welcome popup root that closes through CloseView when the back button signal fires, subscribing
 * on enable and unsubscribing on disable so a disabled popup ignores it.
 */
using PearlsPeril.AdventureClubs.Chat;
using PearlsPeril.AdventureClubs.Community;
using PearlsPeril.AdventureClubs.TLQ;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Signals;

namespace PearlsPeril.AdventureClubs.Tutorial
{
	public class AdventureClubsWelcomeUIRoot : ABaseSceneRoot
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
