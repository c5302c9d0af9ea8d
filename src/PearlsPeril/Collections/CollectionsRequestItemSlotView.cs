/*
 * One option slot of the request popup, showing a description, a button label, an icon from its
 * own sprite library and an optional delivery timer. It remembers the single click handler it
 * registered, so the popup can swap or clear that handler without touching other listeners on the
 * button.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using TMPro;
using Alsanor.UguiExtensions.SpriteLibrary;
using Alsanor.MinMVC;
using PearlsPeril.Localization;

namespace PearlsPeril.Collections
{
	public class CollectionsRequestItemSlotView : MonoBehaviour
	{
		[SerializeField]
		private TextMeshProUGUI description;

		[SerializeField]
		private TextMeshProUGUI label;

		[SerializeField]
		private GameObject deliveryTimer;

		[SerializeField]
		private Image icon;

		[SerializeField]
		private SpriteLibrary sprites;

		[SerializeField]
		private Button button;

		private UnityAction buttonAction;

		void Awake()
		{
			deliveryTimer.SetActive(false);
		}

		public void SetDescription(string text)
		{
			description.text = text;
		}

		public void SetButtonLabel(string text)
		{
			label.text = text;
		}

		public void EnableButton(bool isEnabled)
		{
			button.interactable = isEnabled;
		}

		public void SetIcon(string iconId)
		{
			icon.SetSprite(sprites.FindSprite(iconId));
		}

		/// <summary>
		/// The timer and the button are mutually exclusive: showing the timer hides the button.
		/// </summary>
		public void ShowDeliveryTimer(bool isEnabled)
		{
			button.gameObject.SetActive(!isEnabled);
			deliveryTimer.SetActive(isEnabled);
		}

		/// <summary>
		/// Removing first keeps at most one handler added through this method attached.
		/// </summary>
		public void AddButtonAction(UnityAction action)
		{
			RemoveButtonAction();
			buttonAction = action;
			button.onClick.AddListener(action);
		}

		public void RemoveButtonAction()
		{
			if (buttonAction != null)
			{
				button.onClick.RemoveListener(buttonAction);
				buttonAction = null;
			}
		}
	}
}
