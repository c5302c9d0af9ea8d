using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Signals;

namespace PearlsPeril.Tutorial
{
	/// <summary>
	/// Overlay with a character and a message: any tap on it is reported, and a feature button can
	/// be laid over an object of the island so that tapping it goes on.
	/// </summary>
	public class SimpleTutorialOverlayRoot : BaseTutorialOverlayRoot
	{
		[SerializeField] private Button anyClickButton;
		[SerializeField] private Image characterImage;
		[SerializeField] private BubbleLayout bubbleLayout;
		[SerializeField] private GameObject featureButton;

		public readonly AwaitSignal AnyClickSignal = new AwaitSignal();

		public GameObject FeatureButton => featureButton;

		protected override void Awake()
		{
			anyClickButton.onClick.AddListener(AnyClickSignal.Dispatch);
			featureButton.SetActive(false);
			bubbleLayout.gameObject.SetActive(false);
			base.Awake();
		}

		public void SetCharacterSprite(Sprite sprite)
		{
			characterImage.sprite = sprite;
			characterImage.gameObject.SetActive(true);
		}

		public void ShowMessage(string text)
		{
			bubbleLayout.SetText(text);
			bubbleLayout.gameObject.SetActive(true);
		}

		/// <summary>
		/// Lays the button over the target, above the blocking panel.
		/// </summary>
		public void ActivateFeatureOverlayButton(GameObject target, GameObject button)
		{
			button.transform.position = target.transform.position;
			button.transform.SetAsLastSibling();
			button.SetActive(true);
		}
	}
}
