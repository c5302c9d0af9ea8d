namespace PearlsPeril.Island
{
	/// <summary>
	/// Selection panel of buildings and monuments; by default the buttons show while the item can
	/// still be upgraded.
	/// </summary>
	public abstract class AUpgradableSelectionPanel : AResizeableSelectionPanel
	{
		public override void HandleItemSelected(bool isSelected, IsoItem isoItem)
		{
			base.HandleItemSelected(isSelected, isoItem);
			if (gameObject.activeSelf)
			{
				Show(isoItem);
			}
		}

		protected virtual void Show(IsoItem item)
		{
			SetPanelLayout(!item.IsMaxLevel);
		}
	}
}
