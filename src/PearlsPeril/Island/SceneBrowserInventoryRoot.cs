/*
 * Inventory panel for the scene browser, shown by Init and hidden by its close button or by the
 * back-button signal.
 */
using PearlsPeril.SceneBrowser;
using UnityEngine;
using UnityEngine.UI;
using Newtonsoft.Json;

namespace PearlsPeril.Island
{
	public class SceneBrowserInventoryRoot : ABaseSceneRoot
	{
		[SerializeField] private Button closeButton;

		private void Start()
		{
			closeButton.onClick.AddListener(Deactivate);
		}

		public void Init()
		{
			gameObject.SetActive(true);
		}

		protected override void OnEnable()
		{
			// Added here and removed in OnDisable, so Deactivate hears back presses only while the
			// panel is enabled.
			onBackButtonSignal.AddListener(Deactivate);
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			onBackButtonSignal.RemoveListener(Deactivate);
			base.OnDisable();
		}
		private void Deactivate()
		{
			gameObject.SetActive(false);
		}
	}
}
