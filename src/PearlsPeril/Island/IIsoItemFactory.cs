/*
 * Declares the ways iso items are built: from a config alone, as a preview or a blocker at a grid
 * position, or restored from saved data.
 */
using PearlsPeril.GameState;

namespace PearlsPeril.Island
{
	public interface IIsoItemFactory
	{
		IsoItem CreateIsoItem(IsoItemConfig config);

		IsoItem CreateIsoItemPreview(IsoItemConfig config, IntVector2 gridPosition);

		IsoItem CreateIsoItemBlocker(IntVector2 gridPosition);

		IsoItem CreateIsoItemFromSave(IsoItemSaveData savedItem);
	}
}
