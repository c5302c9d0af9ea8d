using UnityEngine;

namespace PearlsPeril.Island
{
	/// <summary>
	/// Selection panel with a row of action buttons that is left out, shrinking the panel, when
	/// the item offers no action.
	/// </summary>
	public abstract class AResizeableSelectionPanel : ASelectionPanel
	{
		[SerializeField] private GameObject buttonsLayout;

		protected void SetPanelLayout(bool showButtons)
		{
			buttonsLayout.SetActive(showButtons);
		}
	}
}
