/*
 * Declares the manager for the player's island items. It creates, moves, places, stores, sells,
 * deletes and upgrades IsoItem instances, and it keeps a general inventory and a building
 * inventory. It also answers queries about owned items, upgrade levels and total value. Finished
 * items are announced together with their reward through IsoItemFinished. The counts of badges and
 * prestige left tie the unlocking of the next slot to those totals.
 */
namespace PearlsPeril.GameState
{
    using Island;
    using Shared;
    using Alsanor.Signals;
    using System.Collections.Generic;

    public interface IIsoItemManager
    {
        PPSignal<IsoItem, Reward<Resource>> IsoItemFinished { get; }
        IsoItemInventory IsoItemInventory { get; }
        IsoItemInventory BuildingInventory { get; }
        IsoItem PendingItemToStore { get; set; }
        bool CanAddIsoItemSlot { get; }
        bool CanAddBuildingSlot { get; }
        int BadgesLeftToUnlockNextSlot { get; }
        int PrestigeLeftToUnlockNextSlot { get; }
        bool PurchasedAllIsoItemSlots { get; }
        bool PurchasedAllBuildingSlots { get; }

        void UnlockIsoItemInventory();
        void UnlockBuildingInventory();

        /// <summary>
        /// Gets the previous position as fromPosition; the destination is not a parameter.
        /// </summary>
        void Move(IsoItem isoItem, IntVector2 fromPosition);
        /// <summary>
        /// prestige defaults to 0 when omitted, while Add requires it.
        /// </summary>
        void Create(IsoItem isoItem, int prestige = 0);
        /// <summary>
        /// Placing from inventory and selling from inventory both address the slot by its index.
        /// </summary>
        void PlaceFromInventory( IsoItem isoItem, int inventoryIndex );
        void AddToInventory(IsoItem isoItem);
        void Add(IsoItemSaveData isoItemSaveData, int prestige);
        void Delete(IsoItem isoItem);
        void FinishUpgrade(IsoItem isoItem, Reward<Resource> upgradeReward);
        void FinishContract(IsoItem isoItem);
        void StartUpgrade(IsoItem isoItem, bool isPurchase);
        void SellFromInventory(int inventoryIndex);

        List<IsoItem> GetAllConstructedBuildingsAndMonuments();
        List<IsoItemConfig> GetFutureBuildings();
        bool HasItem(int itemId);
        bool HasItemOnIsland(int itemId);
        bool HasBuildingStored(int itemId);
        bool IsItemAtMaximumUpgradeLevel(int itemId);
        int GetBuildingsAtLevelCount(int level);
        IsoItem GetPlayerIsoItem(int itemId);
        int GetUnlockedBuildingAmount();
        List<IsoItemSaveData> GetPlayerIsoItems(string category);
        int GetTotalValueOfPlayerItems();
        IEnumerable<string> GetCategoriesFromItems(IEnumerable<string> ids);
        IEnumerable<string> GetShopCategoriesFromItems(IEnumerable<string> ids);
        void PlaceFromRewardableInventory(IsoItem isoItem);
    }
}
