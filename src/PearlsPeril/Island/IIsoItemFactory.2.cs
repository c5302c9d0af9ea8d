/*
 * Declares the ways to build an IsoItem: as a preview at a grid position, from saved data, as a
 * cloud or blocker at a grid position, or from a config.
 */
namespace PearlsPeril.Island
{
    using GameState;

    public interface IIsoItemFactory
    {
        IsoItem CreateIsoItemPreview(IsoItemConfig config, IntVector2 gridPosition);
        IsoItem CreateIsoItemFromSave(IsoItemSaveData savedItem);
        IsoItem CreateIsoItemCloud(IntVector2 gridPosition);
        IsoItem CreateIsoItemBlocker( IntVector2 gridPosition );
        IsoItem CreateIsoItem( IsoItemConfig config );
    }
}
