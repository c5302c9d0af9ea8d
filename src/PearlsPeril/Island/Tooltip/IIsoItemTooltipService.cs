
/*
 * Contract with Init taking an IslandIsoUIController, item selection and deselection, and a
 * placeable flag setter.
 */
namespace PearlsPeril.Island.Tooltip
{
	public interface IIsoItemTooltipService
	{
		void Init(IslandIsoUIController viewController);

		void Select(IsoItem isoItem);

		void Deselect(IsoItem isoItem);

		void SetPlaceable(bool placeable);
	}
}
