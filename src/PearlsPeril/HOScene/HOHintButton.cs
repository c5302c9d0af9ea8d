/*
 * Hint button whose interactable state follows its cooldown progress; the arrow hooks are empty so
 * subclasses can fill them.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.HOScene
{
	/// <summary>
	/// Hint button: usable only once its cooldown is full.
	/// </summary>
	public class HOHintButton : MonoBehaviour
	{
		[SerializeField] protected Button button;

		public Button.ButtonClickedEvent OnClick => button.onClick;

		public RectTransform RectTransform => (RectTransform)transform;

		public virtual void ShowArrow()
		{
		}

		public virtual void HideArrow()
		{
		}

		public virtual void SetCooldownProgress(float progress, int timeRemaining)
		{
			// The base ignores timeRemaining, and only a full cooldown, progress 1 or more,
			// enables clicks.
			SetInteractable(progress >= 1);
		}

		public virtual void SetInteractable(bool interactable)
		{
			button.interactable = interactable;
		}

		public void SetEnabled(bool enabled)
		{
			// Goes through SetCooldownProgress so that subclasses overriding it also react to
			// being enabled or disabled.
			SetCooldownProgress(enabled ? 1 : 0, 0);
		}
	}
}
