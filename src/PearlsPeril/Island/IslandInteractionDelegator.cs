/*
 * IsDraggingIsoItem is decided at drag begin and holds until drag end, so OnDrag and OnEndDrag
 * move the item only when the drag began on it. Mouse hover receives every drag event whether or
 * not an item moves. Drag begin and drag end run the BeginDragIsoItem and EndDragIsoItem commands
 * taken from the context.
 */
using PearlsPeril.Island.Interaction;
using PearlsPeril.Island.IsoItems;
using UnityEngine.EventSystems;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
	/// <summary>
	/// Hands the island's pointer events on: taps and bubble taps to the touch chain, a drag that
	/// starts on the selected movable item to the item move, and hover to the mouse hover.
	/// </summary>
	public class IslandInteractionDelegator : IIslandInteractionDelegator
	{
		[Inject]
		public IContext context;

		[Inject]
		public IIslandModel islandModel;

		[Inject]
		public IGridService gridService;

		[Inject]
		public IGridMapService gridMapService;

		[Inject]
		public IIsoItemViewControllerService isoItemViewControllerService;

		[Inject]
		public IMouseHover mouseHover;

		private HandleIslandTouchInput touchInput;
		private IntVector2 dragOffset;

		public bool IsDraggingIsoItem { get; private set; }

		[PostInjection]
		public void OnPostInjection()
		{
			// Created after injection, because creating it needs the injected context.
			touchInput = context.Create<HandleIslandTouchInput>();
		}

		public void HandleItemSelectedFromPanelInfoBubble(IsoItem isoItem)
		{
			touchInput.HandleItemSelected(isoItem);
		}

		public void OnPointerClick(PointerEventData eventData)
		{
			touchInput.OnPointerClick(eventData);
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			mouseHover.OnBeginDrag(eventData);

			// Only a drag that starts on the selected item moves it; any other drag pans.
			var isoItem = islandModel.SelectedIsoItem;
			var pressPosition = gridService.ScreenToGridPosition(eventData.pressPosition);
			// Requires Normal mode, a selected movable item and a press inside that item's
			// footprint.
			IsDraggingIsoItem = islandModel.Mode == IslandModus.Normal && isoItem != null && isoItem.IsMoveable
				&& IsOnItem(isoItem, pressPosition);

			if (IsDraggingIsoItem)
			{
				// The offset from the pressed cell to the item's origin keeps the grabbed cell
				// under the pointer. Example: an item at (4,6) pressed at (5,7) gives (-1,-1); the
				// pointer at (8,9) then places the item at (7,8).
				dragOffset = isoItem.DisplayedGridPosition - pressPosition;
				context.Get<BeginDragIsoItem>().Execute();
			}
		}

		public void OnDrag(PointerEventData eventData)
		{
			mouseHover.OnPositionUpdate(eventData);
			if (!IsDraggingIsoItem)
			{
				return;
			}

			var isoItem = islandModel.SelectedIsoItem;
			var gridPosition = gridService.ScreenToGridPosition(eventData.position) + dragOffset;
			// The view updates only when the grid cell changes, and placeability is checked at
			// each new cell.
			if (gridPosition != isoItem.DisplayedGridPosition)
			{
				isoItem.DisplayedGridPosition = gridPosition;
				var viewController = isoItemViewControllerService.GetViewController(isoItem);
				viewController.SetPosition(gridPosition);
				viewController.SetPlaceableIndication(gridMapService.IsIsoItemPlaceableAtPosition(isoItem, gridPosition));
			}
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			mouseHover.OnEndDrag(eventData);
			if (IsDraggingIsoItem)
			{
				// The flag is cleared before the end command runs.
				IsDraggingIsoItem = false;
				context.Get<EndDragIsoItem>().Execute();
			}
		}

		private static bool IsOnItem(IsoItem isoItem, IntVector2 gridPosition)
		{
			var origin = isoItem.DisplayedGridPosition;
			// The bounds are half-open: an item at (4,6) with width 2 and height 3 covers x from 4
			// to 5 and y from 6 to 8.
			return gridPosition.x >= origin.x && gridPosition.x < origin.x + isoItem.Config.width
				&& gridPosition.y >= origin.y && gridPosition.y < origin.y + isoItem.Config.height;
		}
	}
}
