/*
 * Adds a fill image and an animator to the hint button. Cooldown progress is mirrored into the
 * fill, and the animation switches when interactability changes, before both calls pass to the
 * base button.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.HOScene
{
	public class NewHOHintButton : HOHintButton
	{
		private const string CHARGING_TRIGGER = "loading";
		private const string READY_TRIGGER = "charged";
		[SerializeField] private Image progressFillImage;
		[SerializeField] private Animator animator;

		public override void SetCooldownProgress(float progress, int timeRemaining)
		{
			if(progressFillImage != null)
				progressFillImage.fillAmount = progress;
			
			base.SetCooldownProgress(progress, timeRemaining);
		}

		public override void SetInteractable(bool interactable)
		{
			// Triggers fire only on a real change, and the opposite trigger is reset first so a
			// pending one cannot play afterwards.
			if (animator != null && button.interactable != interactable)
			{
				animator.ResetTrigger(!interactable ? READY_TRIGGER : CHARGING_TRIGGER);
				animator.SetTrigger(!interactable ? CHARGING_TRIGGER : READY_TRIGGER);
			}
			
			base.SetInteractable(interactable);
		}
	}
}
