namespace PearlsPeril.Island
{
	/// <summary>
	/// Selection panel made of renderers (buttons, prices, stars...): each one under it renders the
	/// selected item whenever the panel is shown.
	/// </summary>
	public abstract class ASelectionPanel : AIsoPopupPanel
	{
		public override void HandleItemSelected(bool isSelected, IsoItem isoItem)
		{
			base.HandleItemSelected(isSelected, isoItem);
			if (gameObject.activeSelf)
			{
				foreach (var panelRenderer in GetComponentsInChildren<IIsoPanelRenderer>(true))
				{
					panelRenderer.IsoPanel = this;
					panelRenderer.Render();
				}
			}
		}
	}
}
