using PearlsPeril.Events;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Island
{
	/// <summary>
	/// Tells the player that an event has ended, in that event's own art; the trigger finishes the
	/// event once this popup is closed.
	/// </summary>
	public class EventOverPopupRoot : ABaseSceneRoot
	{
		[SerializeField] private Button closeButton;
		[SerializeField] private Image mainIcon;
		[SerializeField] private TMP_Text titleLabel;

		protected override void Awake()
		{
			base.Awake();
			closeButton.onClick.AddListener(CloseView);
			onBackButtonSignal.AddListener(CloseView);
		}

		public void Init(EventBundle bundle)
		{
			titleLabel.text = bundle.GetText("title");
			mainIcon.SetSprite(bundle.GetSprite(EventBundle.MAIN_ICON));
		}
	}
}
