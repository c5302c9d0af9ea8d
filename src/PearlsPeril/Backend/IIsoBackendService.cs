/*
 * Declares the server calls for island changes on top of IBackendService. They cover moving,
 * creating, deleting, finishing, upgrading, storing and placing iso items, unlocking regions and
 * inventories, and inventory sales and purchases. Only Purchase and PurchaseBuildingInventorySlot
 * return a Wooroutine<bool> a caller can wait on; every other call returns nothing.
 */
namespace PearlsPeril.Backend
{
    using GameState;
    using Shop;
    using Island;
    using Alsanor.Coroutines;

    public interface IIsoBackendService : IBackendService
    {
        /// <summary>
        /// Identifies the item by its old and new grid positions rather than by an IsoItem.
        /// </summary>
        void Move( IntVector2 oldPosition, IntVector2 newPosition );
        void Create( IsoItem item );
        void Delete( IsoItem item );
        void UnlockRegion( IntVector2 region );
        void Finish( IsoItem item, bool discount, string reward, string secure );
        void InstantFinish( IsoItem item, bool discount, string reward, string secure );
        void FinishContract( IsoItem item );
        void Upgrade( IsoItem item, bool purchase );
        void Store( IsoItem item );
        void StoreBuilding( IsoItem item );
        void PlaceIsoItem( IsoItem item, int index );
        void PlaceBuilding( IsoItem item );
        void PlaceRewardable( IsoItem isoItem );
        void AddRewardableToInventory( string isoItemId );
        /// <summary>
        /// Inventory entries here are addressed by an integer index, as in PlaceIsoItem.
        /// </summary>
        void Sell(int index);
        Wooroutine<bool> Purchase(int index);
        Wooroutine<bool> PurchaseBuildingInventorySlot(int index);
        void UnlockInventory();
        void UnlockBuildingInventory();
        void MarkDecorationTutorialCompleted();
    }
}
