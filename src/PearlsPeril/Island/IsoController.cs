/*
 * Turns pointer input on the isometric island into hover, selection and drag-to-move of grid
 * items. A click picks the item under the pointer through the grid and map services. A drag that
 * starts on the selected item moves it: OnBeginDrag fixes a grid offset, OnDrag records the
 * pointer, Update re-projects it every frame and checks whether the item fits, and OnEndDrag
 * commits the move. isDragging, selectedItem and hoveredItem are shared by all these handlers, and
 * deselection always resets an item to its stored grid position. Only on the home island does the
 * controller keep a selection and subscribe to the item's events.
 */
using System;
using System.Collections.Generic;
using DG.Tweening;
using MinMVC;
using MinMVC.Extensions;
using PearlsPeril.Backend;
using PearlsPeril.Cursor;
using PearlsPeril.EventSystems;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.EventSystems;

namespace PearlsPeril.Island
{
    /// <summary>
    /// The same component handles clicks, drags and hover and supplies the cursor for the item
    /// under the pointer.
    /// </summary>
    public class IsoController : ContextBehaviour, IPointerClickHandler, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerEnterHandler, IPointerExitHandler, ICursorHandler
    {
        [SerializeField]
        private SelectionMarker selectionMarker;
		

        [Inject]
        public GridMapService mapService;

        [Inject]
        public GridService gridService;

        [Inject]
        public IsoFactoryService isoFactoryService;

        [Inject]
        public IIsoTooltipVisibility isoTooltipVisibility;

        [Inject]
        public Alsanor.UnityFramework.ISceneManager sceneManager;

        [Inject]
        public ICustomMouseCursorService customMouseCursorService;

        [HideInInspector]
        [Inject]
        public global::Shared.Audio.AudioController audioController;

        /// <summary>
        /// Non-null only on the home island. Its Destroyed and Selected handlers are attached while
        /// it is held.
        /// </summary>
        private IsoItem selectedItem;

        /// <summary>
        /// At most one item is hovered at a time, and HoverItem clears the previous one first.
        /// </summary>
        private IsoItem hoveredItem;

        /// <summary>
        /// True for any drag in progress, whether or not an item is being moved. It blocks hover
        /// updates and changes how clicks are handled.
        /// </summary>
        private bool isDragging;

        /// <summary>
        /// Grid distance from the cell under the press to the item's position, added to every later
        /// pointer cell so the item keeps its grab point.
        /// </summary>
        private IntVector2 dragOffset;

        /// <summary>
        /// Latest screen position of a drag, recorded in OnDrag and converted to a grid cell in
        /// Update.
        /// </summary>
        private Vector2 dragPosition;

        private bool isMouseOverMap;

        /// <summary>
        /// Raised with both true and false, even when no item is selected.
        /// </summary>
        public event Action<bool> DraggingStarted = delegate { };

        private bool IsHomeIsland
        {
            get
            {
                return isoFactoryService.isHomeIsland;
            }
        }

        /// <summary>
        /// An object drag needs a selected item that is being dragged. The setter still raises
        /// DraggingStarted when nothing is selected.
        /// </summary>
        public bool IsDraggingObject
        {
            get
            {
                return selectedItem != null && selectedItem.IsDragged;
            }
            private set
            {
                if (selectedItem != null)
                {
                    selectedItem.IsDragged = value;
                }
                DraggingStarted(value);
            }
        }

        /// <summary>
        /// Clears the current selection before selecting the new item, so a null item only
        /// deselects.
        /// </summary>
        public void ForceSelectItem (IsoItem item)
        {
            if (selectedItem != null)
                DeselectItem ();
            
            if (item != null)
                SelectItem (item);
        }

        private void Awake()
        {
            Context.Inject(this);
        }

        public void OnPointerEnter(PointerEventData eventData)
        {
        }

        public void OnPointerExit(PointerEventData eventData)
        {
        }

        /// <summary>
        /// Skipped during a drag, so hover doesn't change while anything is moving.
        /// </summary>
        public void ForceHover(IsoItem item)
        {
            if (isDragging)
            {
                return;
            }

            HoverItem(item);
        }

        private void OnMouseOver()
        {
            // Hover tracking runs only while isMouseOverMap is true and no drag is active.
            if (!isMouseOverMap)
                return;
            
            if (isDragging)
                return;
			
            IsoItem item = GetItemAtScreenPosition(Input.mousePosition);
            if (item == null)
            {
                ReleaseMouseOverItem();
                return;
            }
            HoverItem(item);
        }

        private void HoverItem(IsoItem item)
        {
            // Selected items never show hover, and an item that is already hovered is left alone
            // so the hover isn't reset.
            if (item.IsSelected || item.IsHovered)
            {
                return;
            }

            ReleaseMouseOverItem();
            item.IsHovered = true;
            hoveredItem = item;
        }

        private void ReleaseMouseOverItem()
        {
            if (hoveredItem == null)
            {
                return;
            }

            hoveredItem.IsHovered = false;
            hoveredItem = null;
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            IsoItem item = GetItemAtScreenPosition(eventData.position);
			
			
            // The current selection no longer reports IsSelected, so it is deselected before the
            // click is compared against it.
            if (selectedItem != null && item == selectedItem && !selectedItem.IsSelected)
            {
                DeselectItem();
            }
			
            // A click that ends a drag does nothing more.
            if (isDragging == false)
			{
				// A different item, or empty ground, is under the pointer. The old selection is
				// cleared and the sound plays before SelectItem runs, and SelectItem ignores null,
				// so clicking empty ground only deselects.
				if (item != selectedItem)
				{
	                if (selectedItem != null)
	                {
	                    DeselectItem();
	                }

				audioController.PlaySFX ("ui_confirmation_click.mp3");

				SelectItem(item);
				}
				else
				{
                	// A click on the selected item toggles it off, but only when the pointer falls
                	// within the cells from GetCoveredAreaPlusOne.
                	if (IsTouchingSelectedItem(eventData.position))
	                {
	                    DeselectItem();
	                }
				}
			}
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            isDragging = true;

            // The high framerate modifier is keyed by this instance's ID and released with the
            // same key in OnEndDrag.
            Alsanor.Common.Framerate.ActivateModifier(Alsanor.Common.Framerate.Setting.High, GetInstanceID());

            // An object drag needs three things: a selected item, a press inside that item's area,
            // and a movable category. Any other drag leaves the item in place.
            if (selectedItem != null && IsTouchOverItem(eventData.pressPosition, selectedItem)
                && IsoCategory.IsMovable(selectedItem.Config.category))
            {
                isoTooltipVisibility.HideTooltipsSignal.Dispatch();
                IsDraggingObject = true;
                // The press position is used, not the current one, so the offset matches where the
                // drag began.
                SetDragOffset(eventData.pressPosition, selectedItem.DisplayedGridPosition);
                customMouseCursorService.SetOverrideCursor(CustomCursorType.Default);
            }
            else
            {
                IsDraggingObject = false;
            }
        }

        public void OnDrag(PointerEventData eventData)
        {
            if (IsDraggingObject)
            {
                dragPosition = eventData.position;
            }
        }

        private void Update()
        {
            if (IsDraggingObject)
            {
                // Example: dragOffset (2,3) with the pointer over cell (6,6) gives (8,9). The item
                // is removed from the map service only when the cell changes.
                IntVector2 newGridPosition = gridService.ScreenToGridPosition(dragPosition);
                newGridPosition += dragOffset;
                if (newGridPosition != selectedItem.DisplayedGridPosition)
                {

                    selectedItem.DisplayedGridPosition = newGridPosition;
                    mapService.RemoveItem(selectedItem);
                }
                // Placeability is rechecked every frame at the new cell and exposed through
                // IsPlaceable.
                selectedItem.IsPlaceable = mapService.IsItemPlaceableAtPosition(selectedItem, newGridPosition);


            }

        }

        public void OnEndDrag(PointerEventData eventData)
        {
            Alsanor.Common.Framerate.DeactivateModifier(GetInstanceID());
            isDragging = false;
			
            if (IsDraggingObject)
            {

                // Tooltips are faded after a drag unless the item is in the Preview state.
                if (selectedItem.State != IsoItemState.Preview)
                {
                    isoTooltipVisibility.FadeTooltipsSignal.Dispatch();
                }
                // MoveItem places the item only if its displayed cell is placeable. Otherwise the
                // item keeps the displayed cell until deselection resets it.
                MoveItem();
                IsDraggingObject = false;
                customMouseCursorService.DisableOverrideCursor();
            }
        }

        private void SetDragOffset(Vector2 pointerPosition, IntVector2 gridPosition)
        {
            IntVector2 mouseGridPosition = gridService.ScreenToGridPosition(pointerPosition);
            // Example: item at (5,7) pressed on cell (3,4) gives an offset of (2,3).
            dragOffset = gridPosition - mouseGridPosition;
        }

        private void SelectItem(IsoItem item)
        {
            if (item != null && IsItemSelectable(item))
            {
                // IsSelected is set on any selectable item, but the controller holds the selection
                // only on the home island.
                item.IsSelected = true;
                if (IsHomeIsland)
                {
                    selectedItem = item;
                    // If IsSelected still reads false after being set, the item is released with
                    // no handlers attached and no marker shown.
                    if (!item.IsSelected)
                    {
                        selectedItem = null;
                        return;
                    }
                    selectionMarker.Activate(item);
                    selectedItem.Destroyed += HandleItemDestroyed;
                    item.Selected += HandleItemSelected;

                    mapService.UpdateNeighboursForItem(selectedItem);
                }

                // Tooltips are faded unless the friend island scene is loaded or loading.
                if (!sceneManager.IsLoadedOrCurrentlyLoading<FriendIslandRoot>()) {
                    isoTooltipVisibility.FadeTooltipsSignal.Dispatch();
                }
            }
        }

        private void HandleItemSelected(bool state, IsoItem item)
        {
            // Deselection is triggered from the item's side, for example when IsSelected is
            // cleared from outside.
            if (!state)
            {
                item.Selected -= HandleItemSelected;
                DeselectItem();
            }
        }

        private void HandleItemDestroyed(IsoItem item)
        {
            item.Destroyed -= HandleItemDestroyed;

            // Passing true skips MoveItem and the neighbour update for the selection; the
            // destroyed item's neighbours are updated next instead.
            DeselectItem(true);

            mapService.UpdateNeighboursForItem(item);
        }

        private void DeselectItem(bool wasItemDestroyed = false)
        {
            if (selectedItem != null)
            {
                selectedItem.Selected -= HandleItemSelected;
                // The displayed cell is reset to the stored cell first, so an unfinished or
                // unplaceable drag snaps back.
                selectedItem.DisplayedGridPosition = selectedItem.GridPosition;
                selectedItem.IsSelected = false;

                if (selectedItem != null && !wasItemDestroyed)
                {
                    // MoveItem re-places the item at its stored cell, because Update may have
                    // removed it from the map service during a drag.
                    MoveItem();
                    mapService.UpdateNeighboursForItem(selectedItem);
                }

                selectedItem = null;

                isoTooltipVisibility.ShowTooltipsSignal.Dispatch();
            }
        }

        private void MoveItem()
        {
            if (mapService.IsItemPlaceableAtPosition(selectedItem, selectedItem.DisplayedGridPosition))
            {
                mapService.MoveItemToDisplayedPosition(selectedItem);
                // Only a placeable cell commits the move, sets the marker to Placed and marks the
                // item placeable. Otherwise nothing changes.
                selectionMarker.State = SelectionMarker.PlaceableState.Placed;
                selectedItem.IsPlaceable = true;
            }
        }

        private bool IsItemSelectable(IsoItem item)
        {
            // Clouds are an exception: whether they can be selected depends on their region,
            // looked up from the context when needed.
            if (item.Config.category == "clouds")
            {
                RegionManager regionManager = Context.Get<RegionManager>();
                return regionManager.IsRegionForItemSelectable(item);
            }
            return IsoCategory.IsSelectable(item.Config.category);
        }

        /// <summary>
        /// Needs a selected item. The spot from the map service is committed at once, and the item
        /// is marked placeable only when that spot differs from the requested cell.
        /// </summary>
        public void FindPlaceableSpotNear(IntVector2 gridPosition, IntVector2 placementRegion)
        {
            IntVector2 newGridPosition = mapService.FindPlaceableSpotNear(gridPosition, placementRegion, selectedItem);

            if (newGridPosition != gridPosition)
            {
                selectedItem.IsPlaceable = true;
            }
            selectedItem.DisplayedGridPosition = newGridPosition;
            mapService.MoveItemToDisplayedPosition(selectedItem);
        }

        private IsoItem GetItemAtScreenPosition(Vector3 screenPosition)
        {
            IntVector2 position = gridService.ScreenToGridPosition(screenPosition);
            return mapService.GetItemAt(position.x, position.y);
        }

        private bool IsTouchingSelectedItem(Vector3 screenPosition)
        {
            return selectedItem != null && IsTouchOverItem(screenPosition, selectedItem);
        }

        private bool IsTouchOverItem(Vector3 screenPosition, IsoItem item)
        {
            if (item == null)
            {
                return false;
            }

            IntVector2 position = gridService.ScreenToGridPosition(screenPosition);
            // The check uses the cell list from GetCoveredAreaPlusOne rather than the exact
            // footprint.
            List<IntVector2> itemArea = mapService.GetCoveredAreaPlusOne(item);
            return itemArea.Contains(position);
        }

        public CustomCursorType GetDesiredCursor(PointerEventData eventData)
        {
            IsoItem item = GetItemAtScreenPosition(eventData.position);

            // The Select cursor appears only over items that clicking could select. Empty cells
            // and unselectable items get Default.
            if (item != null && IsItemSelectable(item))
            {
                return CustomCursorType.Select;
            }

            return CustomCursorType.Default;
        }
    }
}
