/*
 * Popup that closes itself through CloseView when the close button, the OK button or the back
 * signal fires. When it is destroyed, it also destroys the button object passed to Show.
 */
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Island
{
	public class FeatureImparityUIRoot : ASceneRoot
	{
		public Button closeButton;
		public Button okButton;
		private GameObject featureImparityButton;

		protected override void OnEnable()
		{
			// The back listener is added on enable and removed on disable, so a hidden popup
			// ignores back.
			onBackButtonSignal.AddListener(DestroyPopup);
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			onBackButtonSignal.RemoveListener(DestroyPopup);
			base.OnDisable();
		}

		protected override void Go()
		{
			closeButton.onClick.AddListener(DestroyPopup);
			okButton.onClick.AddListener(DestroyPopup);
		}

		public void Show(GameObject featureImparityButton)
		{
			this.gameObject.SetActive(true);
			this.featureImparityButton = featureImparityButton;
		}

		private void DestroyPopup()
		{
			this.CloseView<FeatureImparityUIRoot>();
		}

		protected override void OnDestroy()
		{
			Destroy(featureImparityButton);
			base.OnDestroy();
		}
	}
}
