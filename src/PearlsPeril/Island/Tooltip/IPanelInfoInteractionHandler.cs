/*
 * Two callbacks taking an IsoItem: a button touch and a pointer enter.
 */
namespace PearlsPeril.Island.Tooltip
{
	public interface IPanelInfoInteractionHandler
	{
		void HandleButtonTouched(IsoItem isoItem);

		void HandlePointerEnter(IsoItem isoItem);
	}
}
