/*
 * Shows the how-to-play popup, which closes from its continue button or the back button.
 */
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Coroutines;

namespace PearlsPeril.Island
{
	public class HowToPlayPopupRoot : ABaseSceneRoot
	{
#pragma warning disable 649
		[SerializeField] Button continueButton;
#pragma warning restore 649

		protected override void OnEnable()
		{
			// Paired with the removals in OnDisable, so re-enabling does not register ClosePopup
			// twice.
			continueButton.onClick.AddListener(ClosePopup);
			onBackButtonSignal.AddListener(ClosePopup);
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			continueButton.onClick.RemoveListener(ClosePopup);
			onBackButtonSignal.RemoveListener(ClosePopup);
			base.OnDisable();
		}

		void ClosePopup()
		{
			CloseView();
		}
	}
}
