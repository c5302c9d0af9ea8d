/*
 * Runs the preview step of placing an isometric item, whether it was bought from the shop or taken
 * from inventory. A preview is created near the screen centre, selected, outlined and kept in
 * currentItem. The UI's buy and cancel events, hooked up in Init, and the item's own deselection
 * then decide what happens to it. Inventory items are placed through the backend and removed from
 * their inventory. Shop items are paid for and given their final state, and for plants a new
 * preview opens one step further along. Clear unhooks the item after each outcome.
 */
using PearlsPeril.Shared;
using PearlsPeril.Backend;
using PearlsPeril.GameState;
using PearlsPeril.Tracking;
using UnityEngine;
using Alsanor.UnityFramework;

namespace PearlsPeril.Island
{
    public class IslandPreviewController : ContextBehaviour
    {
        [SerializeField] private IsoController isoController;

        private const float PLACEMENT_PORTION_OF_SCREEN_X = .5f;
        private const float PLACEMENT_PORTION_OF_SCREEN_Y = .75f;

        [Inject]
        public IsoFactoryService isoFactoryService;
        
        [Inject]
        public IIsoBackendService isoBackendService;
        
        [Inject]
        public IsoItemManager isoItemManager;
        
        [Inject]
        public ResourceManager resourceManager;

        [Inject]
        public GridService gridService;

        [Inject]
        public GridMapService gridMapService;

        [Inject]
        public IIsoTooltipVisibility isoTooltipVisibility;

        [Inject]
        public ISceneManager sceneManager;

        /// <summary>
        /// Looked up on every access, so IslandIsoRoot must be registered with the scene manager
        /// whenever an effect is played.
        /// </summary>
        private IsoItemEffectsController IsoItemEffectController {
            get {
                return sceneManager.Get<IslandIsoRoot>().isoItemEffectsController;
            }
        }

        private IsoItem currentItem;

        // fromInventoryIndex > -1 => placing an item that was already bought or the storage
        private int fromInventoryIndex = -1;
        
        private int outlineLayer;
        
        private IsoItem previouslySpawnedItem;

        /// <summary>
        /// Context.Inject fills the [Inject] fields, so none of them can be used before Awake has
        /// run.
        /// </summary>
        private void Awake () {
            Context.Inject (this);
            outlineLayer = LayerMask.NameToLayer("outline");
        }

        public void CreatePreviewItem(IsoItemConfig itemConfig) {
            CreatePreviewItem(itemConfig, default(IntVector2));
        }

        /// <summary>
        /// Stores the slot so that HandleBought later takes the inventory path; buildings are shown
        /// at their maximum level.
        /// </summary>
        public void CreatePreviewItemFromInventory(IsoItemConfig itemConfig, int fromInventoryIndex, bool isBuilding) {
            this.fromInventoryIndex = fromInventoryIndex;
            IntVector2 gridPosition = GetGridPositionForScreenCenter();
            IsoItem item = isoFactoryService.CreateItemPreview(itemConfig, gridPosition);

            if (isBuilding)
            {
                item.Level = item.MaxLevel;
            }
            
            CreatePreviewForIsoItem(gridPosition, item);
        }

        private void CreatePreviewItem(IsoItemConfig itemConfig, IntVector2 gridPosition) {
            isoTooltipVisibility.HideTooltipsSignal.Dispatch();

            // A zero vector counts as no position, so a requested spot equal to
            // default(IntVector2) is also replaced by the screen centre.
            if(gridPosition == default(IntVector2)) {
                gridPosition = GetGridPositionForScreenCenter();
            }

            IsoItem item = isoFactoryService.CreateItemPreview (itemConfig, gridPosition);

            CreatePreviewForIsoItem(gridPosition, item);
        }

        /// <summary>
        /// The controller searches for a placeable spot near the requested cell, within the
        /// screen-derived dimensions. The item is then remembered and its Selected event hooked, so
        /// that deselecting a preview cancels it.
        /// </summary>
        private void CreatePreviewForIsoItem(IntVector2 gridPosition, IsoItem item) {
            isoController.ForceSelectItem(item);
            isoController.FindPlaceableSpotNear(gridPosition, GetItemPlacementDimensions());
            item.IsPlaceable = item.IsPlaceable;
            currentItem = item;
            item.Selected += HandleSelected;
            item.CenterScreen();
            ForceOutlinePreviewItemView(item);
        }

        private void ForceOutlinePreviewItemView(IsoItem item)
        {
            IsoItemView view = IsoItemView.Find(item);
            SpriteRenderer[] spritesToChange = view.GetComponentsInChildren<SpriteRenderer>();
            foreach (SpriteRenderer spriteToChange in spritesToChange)
            {
                spriteToChange.gameObject.layer = outlineLayer;
            }
        }

        private void HandleCancelled() {
            isoTooltipVisibility.ShowTooltipsSignal.Dispatch();
            currentItem.Destroy ();
            Clear ();
        }

        private void HandleBought() {
            isoTooltipVisibility.ShowTooltipsSignal.Dispatch();
            if(fromInventoryIndex > -1) {
                // Inventory placement ends any chain of plant spawns, so the next shop plant
                // starts from its default offset again.
                resetSpawnedItemPositionTracking();
                
                // this is the only way I've found to really spawn the particle effect;
                currentItem.State = IsoItemState.Created;
                currentItem.State = IsoItemState.Default;
                
                // Buildings and other items live in separate inventories, and only the
                // non-building backend call receives the slot index.
                if(currentItem.Config.category == "buildings")
                {
                    isoBackendService.PlaceBuilding(currentItem);
                    isoItemManager.BuildingInventory.RemoveItemAt(fromInventoryIndex);
                }
                else
                {
                    isoBackendService.PlaceIsoItem(currentItem, fromInventoryIndex);
                    isoItemManager.IsoItemInventory.RemoveItemAt(fromInventoryIndex);
                }
                isoItemManager.AddFromStorage(currentItem);
                Clear();
            } else {
                // If Pay returns false, the preview is destroyed through HandleCancelled and
                // nothing else happens.
                if (!resourceManager.Pay (currentItem.Config.GetPrice (), null, TrackingSource.FROM_ISLAND, currentItem.Config)) {
                    HandleCancelled ();
                    return;
                }
                SetIsoState(currentItem);
                currentItem.IsSelected = true;
                Clear();

                IslandShopRoot shopRoot = sceneManager.Get<IslandShopRoot>();
                if (shopRoot)
                {
                    shopRoot.IsDirty = true;
                }

                // Plants chain: a new preview with the same config opens right away. For the first
                // plant the candidate cell is one to the right, so (4,2) becomes (5,2); later
                // plants continue the direction taken from the previous plant instead.
                if (currentItem.Config.category == "plants")
                {
                    // bumping the plant to the next spot
                    IntVector2 offset = new IntVector2(1, 0);
                    IntVector2 currentNewPosition = currentItem.DisplayedGridPosition + offset;

                    currentNewPosition = GetPositionBasedOnPreviousSpawn(currentNewPosition);

                    /*collision check for position change - so that you can place the building
                    without immediately colliding with the previous one */
                    bool isPositionAvaible = gridMapService.IsItemPlaceableAtPosition(currentItem, currentNewPosition);
                    // If the candidate cell is blocked, the bought plant's own cell is passed on,
                    // and CreatePreviewForIsoItem searches for a free spot near it.
                    if (!isPositionAvaible)
                    {
                        currentNewPosition = currentItem.DisplayedGridPosition;
                    }

                    previouslySpawnedItem = currentItem;
                    CreatePreviewItem(currentItem.Config, currentNewPosition);
                }

                // After the plant branch, currentItem is the new preview, which shares the plant
                // config, so this check still skips plants.
                if (currentItem.Config.category != "plants")
                {
                    IsoItemEffectController.ShowCoinCostTextEffect(currentItem);
                }
            }
        }

        /// <summary>
        /// Once a previous plant exists, defaultPosition is ignored and the step is the current
        /// item's offset from that plant after Clamp(-1, 1). A diagonal step keeps only y: a
        /// clamped offset of (1,1) becomes (0,1), so a plant at (5,6) gives (5,7).
        /// </summary>
        private IntVector2 GetPositionBasedOnPreviousSpawn(IntVector2 defaultPosition)
        {
            IntVector2 newPosition = defaultPosition;
            if (previouslySpawnedItem != null)
            {
                IntVector2 currentPosition = currentItem.DisplayedGridPosition;
                IntVector2 currentPositionDiff = currentPosition - previouslySpawnedItem.DisplayedGridPosition;
                currentPositionDiff.Clamp(-1, 1);
                if (currentPositionDiff.x != 0 && currentPositionDiff.y != 0)
                {
                    currentPositionDiff.x = 0;
                }

                newPosition = currentPosition + currentPositionDiff;
            }

            return newPosition;
        }

        private void resetSpawnedItemPositionTracking()
        {
            previouslySpawnedItem = null;
        }

        /// <summary>
        /// Losing selection while still in the Preview state counts as cancelling; deselecting a
        /// placed item does nothing here.
        /// </summary>
        private void HandleSelected(bool state, IsoItem item) {
            if (!state && item.State == IsoItemState.Preview) {
                HandleCancelled();
            }
        }

        /// <summary>
        /// Buildings get Level -1 and end in Default. Other items go to UnderConstruction when
        /// complete_timer is above zero; otherwise they go to Default and play the prestige
        /// effects.
        /// </summary>
        private void SetIsoState(IsoItem item) {
            IsoItemState newState;

            if (item.IsBuilding()) {
                item.Level = -1;
                newState = IsoItemState.Created;
                newState = IsoItemState.Default;
            }
            else {
                newState = item.Config.complete_timer <= 0 ? IsoItemState.Default : IsoItemState.UnderConstruction;
                if (newState != IsoItemState.UnderConstruction)
                {
                    IsoItemEffectController.PlayPrestigeEffects(item, null);
                }
            }

            Debug.Log("set state: " + newState);
            item.State = newState;
        }

        /// <summary>
        /// The Selected handler is removed before deselecting, so the deselection does not reach
        /// HandleSelected and cancel the item.
        /// </summary>
        private void Clear() {
            if(currentItem != null) {
                currentItem.Selected -= HandleSelected;
                currentItem.IsSelected = false;
            }
            fromInventoryIndex = -1;
        }

        private IntVector2 GetGridPositionForScreenCenter() {
            Vector3 screenPosition = new Vector3 (Screen.width * PLACEMENT_PORTION_OF_SCREEN_X, Screen.height * PLACEMENT_PORTION_OF_SCREEN_X, 0);
            return gridService.ScreenToGridPosition(screenPosition);
        }

        /// <summary>
        /// Converts two screen points, placed at fixed fractions of the screen size, to grid cells
        /// and returns their difference as the search area for FindPlaceableSpotNear.
        /// </summary>
        private IntVector2 GetItemPlacementDimensions() {
            float bottomLeftPortionX = .25f;
            float bottomLeftPortionY = .125f;
            float topRightPortionX = PLACEMENT_PORTION_OF_SCREEN_Y;
            float topRightPortionY = .875f;

            Vector3 bottomLeftScreenPosition = new Vector3 (Screen.width * bottomLeftPortionX, Screen.height * bottomLeftPortionY, 0);
            Vector3 topRightScreenPosition = new Vector3 (Screen.width * topRightPortionX, Screen.height * topRightPortionY, 0);

            IntVector2 bottomLeftGridPosition = gridService.ScreenToGridPosition(bottomLeftScreenPosition);
            IntVector2 topRightGridPosition = gridService.ScreenToGridPosition(topRightScreenPosition);

            IntVector2 dimensions = bottomLeftGridPosition - topRightGridPosition;

            return dimensions;
        }

        /// <summary>
        /// Must run before any buy or cancel so that the UI events reach this controller; each call
        /// adds the handlers again.
        /// </summary>
        public void Init () {
            IslandIsoUIController isoUIController = sceneManager.Get<IslandIsoUIRoot>().IslandIsoUiController;
            isoUIController.ItemBought += HandleBought;
            isoUIController.CancelledBuy += HandleCancelled;
        }
    }
}
