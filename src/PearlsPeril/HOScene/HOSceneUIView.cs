using System;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Alsanor.Signals;

namespace PearlsPeril.HOScene
{
	/// <summary>
	/// In-round UI of a hidden-object scene: objects to find, bonus bar, extra-reward and event
	/// chests, and the message that asks the player to look for the clue.
	/// </summary>
	public class HOSceneUIView : BaseHOSceneUIView, IHOSceneUIView
	{
		private const float FLASH_DURATION = 0.5f;

		[SerializeField] private GameObject objectsPanel;
		[SerializeField] private Transform extraRewardChest;
		[SerializeField] private RectTransform eventsChest;
		[SerializeField] private GameObject findClueMessagePanel;
		[SerializeField] private Button findClueMessageButton;
		[SerializeField] private TextMeshProUGUI findClueMessageLabel;

		public Image eventsIcon;

		public readonly PPSignal onStartLookingForClue = new PPSignal();

		public event Action FindClueMessagePanelPressed = () => { };

		private HiddenObjectsToFindPanel objectsToFindPanel;

		public GameObject ObjectsPanel => objectsPanel;

		public override HiddenObjectsToFindPanel ObjectsToFindPanel
		{
			get
			{
				// Set up on first use, so the hint listener is added once.
				if (objectsToFindPanel == null)
				{
					objectsToFindPanel = objectsToFindPanelPhone;
					objectsToFindPanel.gameObject.SetActive(true);
					objectsToFindPanel.HintButton.OnClick.AddListener(OnHintPressed);
				}
				return objectsToFindPanel;
			}
		}

		public RectTransform HintButtonTransform => ObjectsToFindPanel.HintButton.RectTransform;

		public Vector3 EventsChestScreenPosition => RectTransformUtility.WorldToScreenPoint(null, eventsChest.position);

		protected override void Awake()
		{
			findClueMessageButton.onClick.AddListener(() => FindClueMessagePanelPressed());
			base.Awake();
		}

		public override void ResetUI()
		{
			base.ResetUI();
			findClueMessagePanel.SetActive(false);
			SetClueText(null);
			UpdateBonusBarStatus(1, 0);
		}

		public void UpdateBonusBarStatus(int multiplier, float fill)
		{
			bonusBarFill.fillAmount = fill;
			bonusBarLabel.text = "x" + multiplier;
		}

		public void FlashExtraRewardChest()
		{
			Flash(extraRewardChest);
		}

		public void FlashEventChest()
		{
			Flash(eventsChest);
		}

		private void Flash(Transform chest)
		{
			chest.DOKill(true);
			chest.DOPunchScale(0.3f * Vector3.one, FLASH_DURATION);
		}

		public void ShowFindClueMessagePanel(string clueName)
		{
			findClueMessageLabel.text = clueName;
			findClueMessagePanel.SetActive(true);
		}

		/// <summary>
		/// Closing the message starts the clue search: the clue's name takes the place of the list.
		/// </summary>
		public void HideFindClueMessagePanel()
		{
			findClueMessagePanel.SetActive(false);
			SetClueText(findClueMessageLabel.text);
			onStartLookingForClue.Dispatch();
		}

		/// <summary>
		/// A null text hides the clue line.
		/// </summary>
		public void SetClueText(string text)
		{
			ObjectsToFindPanel.ShowClueText(text);
			ObjectsToFindPanel.clueText.gameObject.SetActive(text != null);
		}
	}
}
