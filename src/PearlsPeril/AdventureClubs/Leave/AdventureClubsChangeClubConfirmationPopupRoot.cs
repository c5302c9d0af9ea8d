/*
 * Closes the popup from either its continue button or the back signal.
 */
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.AdventureClubs.Leave {
	public class AdventureClubsChangeClubConfirmationPopupRoot : ASceneRoot {
		[SerializeField] Button continueButton;

		protected override void OnEnable() {
			continueButton.onClick.AddListener(ClosePopup); 
			OnBackButtonSignal.AddListener(ClosePopup);
			base.OnEnable();
		}

		/// <summary>
		/// Removes exactly what OnEnable added, so each enable leaves one listener per source.
		/// </summary>
		protected override void OnDisable() {
			continueButton.onClick.RemoveListener(ClosePopup);
			OnBackButtonSignal.RemoveListener(ClosePopup);
			base.OnDisable();
		}

		void ClosePopup(){
			CloseView<AdventureClubsChangeClubConfirmationPopupRoot>();
		}
	}
}
