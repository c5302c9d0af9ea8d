/*
 * Inventory panel shown by Init and hidden by its close button or the back-button signal; FocusOn
 * passes a tab choice on to the navigation.
 */
using UnityEngine;
using UnityEngine.UI;

using Alsanor.Signals;

namespace PearlsPeril.Island
{
	public class IslandInventoryRoot : ABaseSceneRoot
	{
		[SerializeField] private Button closeButton;
		[SerializeField] private InventoryTabNavigation navigation;

		public PPSignal focusChangedSignal = new PPSignal();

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

		public void FocusOn(InventoryTabType tabType)
		{
			// Acts only while panel and navigation are both active; otherwise the request is
			// dropped and focusChangedSignal does not fire.
			if(isActiveAndEnabled && navigation.isActiveAndEnabled)
			{
				navigation.FocusOn(tabType);
				focusChangedSignal.Dispatch();
			}
		}
	}
}
