using Alsanor.Signals;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Shared
{
	/// <summary>
	/// A popup with a title, a text and one or two buttons. A press sends the button's id
	/// (Left 0, Right 1) and closes the popup; the close button of the Popup mode only closes it.
	/// </summary>
	public class GenericNotificationPopupRoot : ABaseSceneRoot
	{
		public enum Button
		{
			Left = 0,
			Right = 1
		}

		public enum ButtonAction
		{
			LeftButton = 0,
			RightButton = 1
		}

		public readonly PPSignal<int> buttonClickedSignal = new PPSignal<int>();

		[SerializeField]
		private TextMeshProUGUI titleLabel = null;
		[SerializeField]
		private TextMeshProUGUI bodyLabel = null;
		[SerializeField]
		private UnityEngine.UI.Button leftButton = null;
		[SerializeField]
		private TextMeshProUGUI leftButtonLabel = null;
		[SerializeField]
		private UnityEngine.UI.Button rightButton = null;
		[SerializeField]
		private TextMeshProUGUI rightButtonLabel = null;
		[SerializeField]
		private UnityEngine.UI.Button closeButton = null;

		public void Show(GenericNotificationPopupParameters parameters)
		{
			titleLabel.text = parameters.titleText;
			bodyLabel.text = parameters.bodyText;
			leftButtonLabel.text = parameters.leftButtonText;
			rightButtonLabel.text = parameters.rightButtonText;
			rightButton.gameObject.SetActive(parameters.rightButtonText != null);
			closeButton.gameObject.SetActive(parameters.windowMode == GenericNotificationPopupParameters.WindowMode.Popup);

			leftButton.onClick.RemoveAllListeners();
			rightButton.onClick.RemoveAllListeners();
			closeButton.onClick.RemoveAllListeners();
			leftButton.onClick.AddListener(() => Press(Button.Left));
			rightButton.onClick.AddListener(() => Press(Button.Right));
			closeButton.onClick.AddListener(CloseView);
		}

		private void Press(Button button)
		{
			buttonClickedSignal.Dispatch((int)button);
			CloseView();
		}
	}
}
