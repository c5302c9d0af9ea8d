/*
 * Init must come before a store click, because it loads the data that supplies the store url.
 * Every open, store click and close sends its own tracking event with the id. The back button
 * closes the popup only while it is enabled, because its listener is added in OnEnable and removed
 * in OnDisable.
 */
using Alsanor.MinMVC;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.XPromo
{
	/// <summary>
	/// The cross promotion popup (its art is in the scene): a button to its store page and a close button.
	/// </summary>
	public class XPromoPopupRoot : ABaseSceneRoot
	{
		[Inject]
		public IXPromoService xpromoService;

		[SerializeField]
		private Button storeButton;

		[SerializeField]
		private Button closeButton;

		private XPromoId xpromoId;
		private XPromoData data;

		public void Init(XPromoId id)
		{
			xpromoId = id;
			// The data is loaded once in Init, and HandleStoreClick later reads store_url from it.
			data = xpromoService.GetData(id);
			xpromoService.OnPopupOpened(id);
			xpromoService.Track("xpromo__open_popup", id);
		}

		private void Start()
		{
			// Start runs once per instance, so the button listeners are not added twice.
			storeButton.onClick.AddListener(HandleStoreClick);
			closeButton.onClick.AddListener(HandleClose);
		}

		protected override void OnEnable()
		{
			onBackButtonSignal.AddListener(HandleClose);
			base.OnEnable();
		}

		protected override void OnDisable()
		{
			onBackButtonSignal.RemoveListener(HandleClose);
			base.OnDisable();
		}

		private void HandleStoreClick()
		{
			xpromoService.Track("xpromo__click_store", xpromoId);
			Application.OpenURL(data.store_url);
			CloseView();
		}

		private void HandleClose()
		{
			xpromoService.Track("xpromo__close_popup", xpromoId);
			CloseView();
		}
	}
}
