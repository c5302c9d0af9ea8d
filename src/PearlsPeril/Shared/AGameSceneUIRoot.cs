using UnityEngine.UI;

namespace PearlsPeril.Shared
{
	/// <summary>
	/// Base of the game scenes' UI roots: the pause button, and the back button, which does its
	/// work only once the game UI is shown.
	/// </summary>
	public abstract class AGameSceneUIRoot : ABaseSceneRoot
	{
		public Button pauseButton;

		public void ActivateBackButton()
		{
			onBackButtonSignal.RemoveListener(HandleBackButton);
			onBackButtonSignal.AddListener(HandleBackButton);
		}

		protected virtual void HandleBackButton()
		{
			pauseButton.onClick.Invoke();
		}
	}
}
