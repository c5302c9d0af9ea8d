/*
 * Shows the hint button's remaining cooldown as a number and turns an arrow object on or off on
 * request.
 */
using TMPro;
using UnityEngine;

namespace PearlsPeril.HOScene
{
	public class OldHOHintButton : HOHintButton
	{
		[SerializeField] private TextMeshProUGUI timerText;
		[SerializeField] private GameObject arrow;

		public override void ShowArrow() => arrow.gameObject.SetActive(true);

		public override void HideArrow() => arrow.gameObject.SetActive(false);

		public override void SetCooldownProgress(float progress, int timeRemaining)
		{
			base.SetCooldownProgress(progress, timeRemaining);
			// The timer text hides once timeRemaining reaches zero.
			if (timerText != null)
			{
				timerText.text = timeRemaining.ToString();
				timerText.gameObject.SetActive(timeRemaining > 0);
			}
		}
	}
}
