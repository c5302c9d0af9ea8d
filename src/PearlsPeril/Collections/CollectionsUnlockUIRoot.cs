/*
 * Unlock popup that closes through CloseView on the back button, listening only while enabled.
 */
namespace PearlsPeril.Collections
{
	public class CollectionsUnlockUIRoot : ABaseSceneRoot
	{
		protected override void OnEnable()
		{
			onBackButtonSignal.AddListener(ClosePopup);
			base.OnEnable();
		}
		
		protected override void OnDisable()
		{
			onBackButtonSignal.RemoveListener(ClosePopup);
			base.OnDisable();
		}

		private void ClosePopup()
		{
			this.CloseView();
		}
	}
}
