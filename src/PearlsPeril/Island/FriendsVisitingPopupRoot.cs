using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Island
{
	/// <summary>
	/// Shown on a friend's island that five friends have already visited: its rewards are gone
	/// for now. The button or the back button closes it.
	/// </summary>
	public class FriendsVisitingPopupRoot : ABaseSceneRoot
	{
		[SerializeField] private Button closeButton;

		protected override void Awake()
		{
			base.Awake();
			closeButton.onClick.AddListener(CloseView);
			onBackButtonSignal.AddListener(CloseView);
		}
	}
}
