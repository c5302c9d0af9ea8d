/*
 * Keeps the player's placed island items and two stored inventories, one for items and one for
 * buildings, inside the shared game-state save data. Each change is sent to the backend service,
 * and prestige or coins are adjusted to match. Placed items are save records in
 * GameData.iso_items, found by grid coordinates, so lookups use the item's current GridPosition
 * and Move rewrites a record's x/y. Timers are stored as Unix timestamps, with -1 meaning no
 * running timer; CalcStateForItem turns these back into states when query methods rebuild IsoItem
 * objects from records and config.
 */
namespace PearlsPeril.GameState
{
    using Backend;
    using Island;
    using Logging;
    using Shared;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Alsanor.MinMVC;
    using Alsanor.Signals;
    using Island.Inventory;

    public class IsoItemManager: IIsoItemManager
    {
        /// <summary>
        /// Config keys used to fetch the two inventory slot configs.
        /// </summary>
        public const string ISO_ITEM_INVENTORY = "iso_item_inventory";
        public const string BUILDING_INVENTORY = "building_inventory";

        [Inject] public IIsoBackendService backendService;
        [Inject] public Config.IConfigService configService;
        [Inject] public GameStateServices.IGameStateService gameStateService;
        [Inject] public Island.IGridMapService gridMapService;
        [Inject] public IPPTime ppTime;
        [Inject] public IResourceManager resourceManager;
        [Inject] public TrackingService trackingService;
        [Inject] public ILog log;
        [Inject] public IRewardablesInventory rewardablesInventory;

        /// <summary>
        /// Cached on first successful fetch by the lazy properties below.
        /// </summary>
        private IsoItemInventoryConfig buildingInventoryConfig;
        private IsoItemInventoryConfig isoItemInventoryConfig;

        /// <summary>
        /// Dispatched only from FinishUpgrade, carrying the upgraded item and its reward.
        /// </summary>
        public PPSignal<IsoItem, Reward<Resource>> IsoItemFinished { get; private set; }

        public IsoItemManager()
        {
            this.IsoItemFinished = new PPSignal<IsoItem, Reward<Resource>>();
        }

        /// <summary>
        /// Returns the live GameData object, so every mutation through it writes straight into the
        /// save state.
        /// </summary>
        public IsoItemInventory IsoItemInventory
        {
            get { return this.gameStateService.GameData.iso_item_inventory; }
        }

        public IsoItemInventory BuildingInventory
        {
            get { return this.gameStateService.GameData.building_inventory; }
        }

        public IsoItem PendingItemToStore { get; set; }

        public bool CanAddIsoItemSlot
        {
            // True only when slots remain and the badge shortfall is zero or less, i.e. the player
            // already meets the next requirement.
            get { return !this.PurchasedAllIsoItemSlots && this.BadgesLeftToUnlockNextSlot <= 0; }
        }

        public bool CanAddBuildingSlot
        {
            get { return !this.PurchasedAllBuildingSlots && this.PrestigeLeftToUnlockNextSlot <= 0; }
        }

        public int BadgesLeftToUnlockNextSlot
        {
            // The requirement list is indexed by the number of slots already purchased; e.g.
            // purchased 3 reads requirements[3], and if it needs 50 badges with 42 held the result
            // is 8. A surplus gives a negative number. The PurchasedAll check comes first so the
            // index never reaches Count.
            get
            {
                var playersCurrentBadges = this.resourceManager.Badges;
                return this.PurchasedAllIsoItemSlots
                           ? 0
                           : this.IsoItemInventoryConfig.requirements[this.IsoItemInventory.purchased].unlock_badges
                             - playersCurrentBadges;
            }
        }

        public int PrestigeLeftToUnlockNextSlot
        {
            // Same scheme as the badge count, using the building config and prestige instead of
            // badges.
            get
            {
                var playersCurrentPrestige = this.resourceManager.Prestige;
                return this.PurchasedAllBuildingSlots
                           ? 0
                           : this.BuildingInventoryConfig.requirements[this.BuildingInventory.purchased]
                                 .unlock_prestige - playersCurrentPrestige;
            }
        }

        public bool PurchasedAllIsoItemSlots
        {
            // Once purchased reaches the requirement count there is no entry left for a next slot.
            get { return this.IsoItemInventory.purchased >= this.IsoItemInventoryConfig.requirements.Count; }
        }

        public bool PurchasedAllBuildingSlots
        {
            get { return this.BuildingInventory.purchased >= this.BuildingInventoryConfig.requirements.Count; }
        }

        private IsoItemInventoryConfig BuildingInventoryConfig
        {
            // A null result from the config service is not cached, so it is requested again on the
            // next access.
            get
            {
                if(buildingInventoryConfig == null) {
                    buildingInventoryConfig = this.configService.Get<IsoItemInventoryConfig>(BUILDING_INVENTORY);
                }

                return buildingInventoryConfig;
            }
        }

        private IsoItemInventoryConfig IsoItemInventoryConfig
        {
            get
            {
                if(isoItemInventoryConfig == null) {
                    isoItemInventoryConfig = this.configService.Get<IsoItemInventoryConfig>(ISO_ITEM_INVENTORY);
                }

                return isoItemInventoryConfig;
            }
        }

        private IsoItemConfigDict Config
        {
            // Not cached; the config service is asked on every access.
            get { return this.configService.Get<IsoItemConfigDict>(); }
        }

        private List<IsoItemSaveData> isoItems
        {
            get { return this.gameStateService.GameData.iso_items; }
        }

        private RewardedIsoItemsState rewardedItems
        {
            get
            {
                return this.gameStateService.GameData.rewardable_iso_inventory;
            }
        }

        /// <summary>
        /// Sets purchased to 3 whatever it was before, so the next slot's requirement is
        /// requirements[3].
        /// </summary>
        public void UnlockIsoItemInventory()
        {
            this.IsoItemInventory.purchased = 3;
            this.IsoItemInventory.unlocked = true;

            this.backendService.UnlockInventory();
        }

        /// <summary>
        /// The building inventory starts with one slot: the backend is told to unlock it, then to
        /// purchase slot index 0.
        /// </summary>
        public void UnlockBuildingInventory()
        {
            this.BuildingInventory.purchased = 1;
            this.BuildingInventory.unlocked = true;

            this.backendService.UnlockBuildingInventory();
            this.backendService.PurchaseBuildingInventorySlot(0);
        }

        /// <summary>
        /// The item has already been moved, so its GridPosition is the target and fromPosition is
        /// needed to find the old record. Equal positions do nothing. If no record sits at
        /// fromPosition, only the backend is told about the move.
        /// </summary>
        public void Move(IsoItem isoItem, IntVector2 fromPosition)
        {
            var toPosition = isoItem.GridPosition;
            if(toPosition != fromPosition) {
                this.backendService.Move(fromPosition, toPosition);

                var savedItem = this.GetSavedItem(fromPosition);
                if(savedItem != null) {
                    savedItem.x = toPosition.x;
                    savedItem.y = toPosition.y;
                }
            }
        }

        public void Create(IsoItem isoItem,int prestige=0)
        {
            var isoItemSaveData = new IsoItemSaveData(isoItem);
            // Only timed, non-upgradeable items get a finish time; e.g. complete_timer 60000 gives
            // now plus 60 seconds as a Unix timestamp.
            if (isoItem.Config.complete_timer > 0 && !isoItem.IsUpgradeable)
            {
                isoItemSaveData.finished_at = DateTimeExtensions.ToUnixTimeStamp(this.ppTime.UtcNow.AddMilliseconds(isoItem.Config.complete_timer));
            }
            this.Add(isoItemSaveData, prestige);
        }

        /// <summary>
        /// Adds the record and the item's own prestige, then takes the item out of the rewardables
        /// inventory.
        /// </summary>
        public void PlaceFromRewardableInventory(IsoItem isoItem)
        {
            var isoItemSaveData = new IsoItemSaveData(isoItem);
            this.Add(isoItemSaveData, isoItem.Prestige);
            this.rewardablesInventory.PlaceAndRemove(isoItem);
        }

        /// <summary>
        /// Prestige is added as 0 because storing an item keeps its prestige counted. The slot is
        /// removed before the backend call, and for iso items the backend receives the same index.
        /// </summary>
        public void PlaceFromInventory(IsoItem isoItem, int inventoryIndex)
        {
            var isoItemSaveData = new IsoItemSaveData(isoItem);
            this.Add(isoItemSaveData, 0);

            if(isoItem.IsBuilding) {
                this.BuildingInventory.RemoveItemAt(inventoryIndex);
                this.backendService.PlaceBuilding(isoItem);
            } else {
                this.IsoItemInventory.RemoveItemAt(inventoryIndex);
                this.backendService.PlaceIsoItem(isoItem, inventoryIndex);
            }
        }

        /// <summary>
        /// Remove runs without subtracting prestige, so a stored item keeps counting;
        /// SellFromInventory subtracts it later. Remove finds the record by GridPosition, so the
        /// item must still be at its placed position.
        /// </summary>
        public void AddToInventory(IsoItem isoItem)
        {
            if(isoItem.IsBuilding) {
                this.backendService.StoreBuilding(isoItem);

                this.Remove(isoItem, false);
                this.BuildingInventory.StoreItem(isoItem);
            } else {
                this.backendService.Store(isoItem);

                this.Remove(isoItem, false);
                this.IsoItemInventory.StoreItem(isoItem);
            }
        }

        /// <summary>
        /// Only changes local state; callers send their own backend call.
        /// </summary>
        public void Add(IsoItemSaveData isoItemSaveData, int prestige)
        {
            this.isoItems.Add(isoItemSaveData);
            this.resourceManager.Prestige += prestige;
        }

        /// <summary>
        /// Refunds the configured sales_revenue in coins and, through Remove, subtracts the item's
        /// prestige.
        /// </summary>
        public void Delete(IsoItem isoItem)
        {
            this.backendService.Delete(isoItem);
            this.resourceManager.AddResources(Resource.Coins(isoItem.Config.sales_revenue));
            Remove(isoItem);
        }

        private void Remove(IsoItem isoItem, bool subtractPrestige=true)
        {
            // Records are matched by coordinates, not by identity.
            var savedItem = this.GetSavedItem(isoItem.GridPosition);
            this.isoItems.Remove(savedItem);
            this.gridMapService.RemoveItem(isoItem);

            if (subtractPrestige)
            {
                this.resourceManager.Prestige -= isoItem.Prestige;
            }
        }

        public void FinishUpgrade(IsoItem isoItem, Reward<Resource> upgradeReward)
        {
            // Expects a record at the item's position. Resetting finished_at to -1 makes
            // CalcStateForItem return Default for this record afterwards.
            var data = this.GetSavedItem(isoItem.GridPosition);
            data.level = isoItem.Level;
            data.finished_at = -1;

            this.IsoItemFinished.Dispatch(isoItem, upgradeReward);
        }

        public void FinishContract(IsoItem isoItem)
        {
            // Stores now plus the contract time in milliseconds as a Unix timestamp.
            var data = this.GetSavedItem(isoItem.GridPosition);
            data.contract_finished_at = this.GetContractFinishedTimeStamp(isoItem);
        }

        public void Store(IsoItem isoItem)
        {
            AddToInventory(isoItem);
        }

        public void CollectFriendReward(IsoItem isoItem)
        {
            var savedItem = this.GetSavedItem(isoItem.GridPosition);
            if (savedItem != null)
            {
                savedItem.isFriendReward = false;
            }
        }

        /// <summary>
        /// Only the backend is told; no local save record is changed here.
        /// </summary>
        public void Finish(IsoItem isoItem, bool isDiscounted, bool instant)
        {
            if (instant)
            {
                this.backendService.InstantFinish(isoItem, isDiscounted, null, null);
            }
            else
            {
                this.backendService.Finish(isoItem, isDiscounted, null, null);
            }
        }

        public void StartUpgrade(IsoItem isoItem, bool isPurchase)
        {
            // The backend call comes first, then the record gets now plus complete_timer as its
            // finish time, which CalcStateForItem reads as Upgrading until it passes.
            this.backendService.Upgrade(isoItem, isPurchase);

            var savedItem = this.GetSavedItem(isoItem.GridPosition);
            savedItem.finished_at = this.GetUpgradeFinishedTimeStamp(isoItem);
        }

        public void SellFromInventory(int inventoryIndex)
        {
            // The record is read before its slot is removed, because the index refers to the
            // current list. Its config prestige is subtracted here, the prestige that was kept
            // when it was stored.
            var itemSaveData = this.IsoItemInventory.items[inventoryIndex];
            var id = itemSaveData.type_id.ToString();
            this.IsoItemInventory.RemoveItemAt(inventoryIndex);
            this.resourceManager.Prestige -= this.Config[id].prestige;
            this.backendService.Sell(inventoryIndex);
            this.trackingService.TrackSellIsoItem(id);
        }

        public static IsoItemState CalcStateForItem(IsoItem isoItem, IsoItemSaveData savedItem)
        {
            // Example: finished_at in the future on an item under construction gives
            // UnderConstruction, and once it has passed gives ConstructionComplete; -1 stays
            // Default.
            IsoItemState isoItemState = IsoItemState.Default;

            if(savedItem.finished_at > -1) {
                var upgradeOrCraftingFinished = DateTimeExtensions.FromUnixTimeStamp(savedItem.finished_at);
                if(upgradeOrCraftingFinished.IsInFuture()) {
                    isoItemState = isoItem.IsUnderConstruction ? IsoItemState.UnderConstruction : IsoItemState.Upgrading;
                } else {
                    isoItemState = isoItem.IsUnderConstruction ? IsoItemState.ConstructionComplete : IsoItemState.UpgradeComplete;
                }
            }

            return isoItemState;
        }

        private IsoItemSaveData GetSavedItem(IntVector2 position)
        {
            // Returns the first record at those coordinates, or null if none.
            return isoItems.Find(item => item.x == position.x && item.y == position.y);
        }

        private int GetContractFinishedTimeStamp(IsoItem isoItem)
        {
            return this.ppTime.UtcNow.AddMilliseconds(isoItem.Config.contract.time).ToUnixTimeStamp();
        }

        private int GetUpgradeFinishedTimeStamp(IsoItem isoItem)
        {
            return this.ppTime.UtcNow.AddMilliseconds(isoItem.Config.complete_timer).ToUnixTimeStamp();
        }

        private IsoItem CreateIsoItemFromSaveData(IsoItemSaveData data)
        {
            // Only level and state are restored from the record; everything else comes from
            // config.
            var config = this.Config[data.type_id.ToString()];
            var isoItem = new IsoItem(config);
            isoItem.Level = data.level;
            isoItem.State = CalcStateForItem(isoItem, data);

            return isoItem;
        }

        public List<IsoItem> GetAllConstructedBuildingsAndMonuments() {
            // Config keys are parsed to int so they can match the records' type_id. The result is
            // ordered by badge_lock ascending.
            var listOfRelevantIds =
                this.Config
                    .Where(entry => (entry.Value.IsBuilding || entry.Value.IsMonument))
                    .Select(entry => int.Parse(entry.Key))
                    .ToList();

            List<IsoItem> listOfBuildings = this.isoItems
                                                .Where(item => listOfRelevantIds.Contains(item.type_id))
                                                .Select(CreateIsoItemFromSaveData)
                                                .ToList();

            listOfBuildings.Sort((x, y) => x.Config.badge_lock.CompareTo(y.Config.badge_lock));
            return listOfBuildings;
        }

        public List<IsoItemConfig> GetFutureBuildings() {
            // Only placed records are checked, so a building held in the building inventory still
            // counts as future. Results are ordered by badge_lock.
            return this.Config
                .Where(kvp => kvp.Value.IsBuilding &&
                              !this.isoItems.Select(item => item.type_id.ToString()).Contains(kvp.Value.id))
                .Select(kvp => kvp.Value).OrderBy(config=>config.badge_lock).ToList();
        }

        /// <summary>
        /// Checks placed records and the building inventory, but not the iso item inventory.
        /// </summary>
        public bool HasItem(int itemId) {
            return this.HasItemOnIsland(itemId) || this.HasBuildingStored(itemId);
        }

        public bool HasItemOnIsland(int itemId) {
            return isoItems.Exists(item => item.type_id == itemId);
        }

        public bool HasBuildingStored(int itemId) {
            return this.BuildingInventory.ContainsItem(itemId);
        }

        /// <summary>
        /// Looks only at the first placed record of that type.
        /// </summary>
        public bool IsItemAtMaximumUpgradeLevel(int itemId){
            var item = this.GetPlayerIsoItem(itemId);
            return item != null && item.IsMaxLevel;
        }

        public int GetBuildingsAtLevelCount(int level)
        {
            // Rebuilds every building and monument, then counts only buildings at the given level.
            return this.GetAllConstructedBuildingsAndMonuments().Count(item => item.Level == level && item.Config.IsBuilding);
        }

        public IsoItem GetPlayerIsoItem(int itemId)
        {
            // Uses the first record of that type if several exist.
            var saveData = this.isoItems.FirstOrDefault(item => item.type_id == itemId);
            return saveData == null ? null : this.CreateIsoItemFromSaveData(saveData);
        }

        public int GetUnlockedBuildingAmount(){

            // Reads buildings from the grid map rather than the save records. The result counts
            // building configs whose badge_lock the player's badges reach and that have no
            // building of that id on the grid; e.g. with 10 badges, a config locked at 12 is
            // skipped.
            var buildingIds = this.gridMapService.GetAllItems(
                item => item.IsBuilding).Select(item=>item.Config.id);
            var unlocked = from isoItemConfig in configService.Get<IsoItemConfigDict>().Select(kvp => kvp.Value)
                where isoItemConfig.IsBuilding && resourceManager.Badges >= isoItemConfig.badge_lock && ! buildingIds.Contains(isoItemConfig.id)
                select isoItemConfig;

            return unlocked.ToList().Count;
        }

        public List<IsoItemSaveData> GetPlayerIsoItems(string category)
        {
            var itemsOfCategoryConfig = this.Config.Where(kvp => kvp.Value.category == category)
                .Select(kvp => kvp.Value);

            // Decorations and plants count only when no timer is running (finished_at -1), while
            // buildings and monuments need level above -1. Any other category is logged and
            // returns null, so callers must handle null.
            switch(category) {
            case "decorations":
            case "plants":
                return isoItems.Where(item => itemsOfCategoryConfig.Any(c => c.IdAsInt == item.type_id && item.finished_at == -1)).ToList();

            case "buildings":
            case "monuments":
                return isoItems.Where(item => itemsOfCategoryConfig.Any(c => c.IdAsInt == item.type_id && item.level > -1)).ToList();
            }
            this.log.Warn("Category not handled", category);
            return null;
        }

        public int GetTotalValueOfPlayerItems()
        {
            // Sums per config, so each owned type counts once even if the player has several of
            // it.
            var itemsConfigsOfPlayer = this.Config.Where(kvp => this.isoItems.Any(item => kvp.Value.IdAsInt == item.type_id))
                .Select(kvp => kvp.Value);
            return itemsConfigsOfPlayer.Sum(c => c.sales_revenue);
        }

        public IEnumerable<string> GetCategoriesFromItems(IEnumerable<string> ids)
        {
            // Each distinct item category of the given ids, appearing once.
            return this.Config.Where(kvp => ids.Contains(kvp.Key)).Select(c => c.Value.category).Distinct();
        }

        public IEnumerable<string> GetShopCategoriesFromItems(IEnumerable<string> ids)
        {
            // Item categories of the given ids whose shop_category is not "featured".
            var featuredCategories =
                this.Config.Where(kvp => ids.Contains(kvp.Key) && kvp.Value.shop_category != "featured")
                    .Select(kvp => kvp.Value.category)
                    .Distinct();

            // Non-null shop categories of the given ids.
            var normalCategories =
                this.Config.Where(kvp => ids.Contains(kvp.Key))
                    .Select(kvp => kvp.Value.shop_category)
                    .Where(sc => sc != null)
                    .Distinct();

            // The two lists are joined without removing values they share, so a name can appear
            // twice.
            return normalCategories.Concat(featuredCategories);

        }
    }
}
