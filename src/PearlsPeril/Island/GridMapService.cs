/*
 * Keeps a two-dimensional array of GridMapCell objects, created by Init and dropped by Dispose,
 * and records which IsoItem occupies which cells. Each item is written into every cell of its
 * width × height footprint from GridPosition, so lookups, neighbour queries and whole-item removal
 * all walk those footprints. Placement search asks IsIsoItemPlaceableAtPosition about candidates:
 * first the start cell and its plus-shaped neighbours, then growing rectangle rings.
 * IntVector2.zero serves as the not-found result throughout. Most methods index grid directly, so
 * Init has to run first.
 */
using PearlsPeril.Island.IsoItems;
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace PearlsPeril.Island
{
	public class GridMapService : IGridMapService
	{
		/// <summary>
		/// Indexed [x, y]. Init gives each cell its own GridMapCell. Null means there is no grid:
		/// HasGrid is false and Width and Height are 0.
		/// </summary>
		private GridMapCell[,] grid;

		#region Region search methods

		/// <summary>
		/// Walks the ring at distanceFromOrigin around gridPosition, starting at the bottom-left
		/// corner: up the left column, right along the top row, down the right column, then left
		/// along the bottom row without its corners. It returns the first position where the item
		/// fits, or IntVector2.zero. With a zero distance every loop but the first is empty, so
		/// only gridPosition itself is checked.
		/// </summary>
		private IntVector2 CheckRectanglePerimeter(IntVector2 gridPosition, IntVector2 distanceFromOrigin, IsoItem itemToPlace)
		{
			var left = gridPosition.x - distanceFromOrigin.x;
			var right = gridPosition.x + distanceFromOrigin.x;
			var upper = gridPosition.y + distanceFromOrigin.y;
			var bottom = gridPosition.y - distanceFromOrigin.y;
			var checkedPosition = new IntVector2();

			// check left side starting from bottom
			for (int y = bottom; y <= upper; y++)
			{
				checkedPosition = new IntVector2(left, y);
				if (IsIsoItemPlaceableAtPosition(itemToPlace, checkedPosition)) return checkedPosition;
			}

			// check upper side 
			for (int x = left + 1; x <= right; x++)
			{
				checkedPosition = new IntVector2(x, upper);
				if (IsIsoItemPlaceableAtPosition(itemToPlace, checkedPosition)) return checkedPosition;
			}

			// check right side
			for (int y = upper - 1; y >= bottom; y--)
			{
				checkedPosition = new IntVector2(right, y);
				if (IsIsoItemPlaceableAtPosition(itemToPlace, checkedPosition)) return checkedPosition;
			}

			// check bottom side
			for (int x = right - 1; x >= left + 1; x--)
			{
				checkedPosition = new IntVector2(x, bottom);
				if (IsIsoItemPlaceableAtPosition(itemToPlace, checkedPosition)) return checkedPosition;
			}

			return IntVector2.zero;
		}
		#endregion

		/// <summary>
		/// With no grid, Width and Height are 0, so every position is invalid.
		/// </summary>
		private bool IsValidPosition(int x, int y)
		{
			return x >= 0 && x < Width && y >= 0 && y < Height;
		}

		#region public methods

		/// <summary>
		/// Reduces the offset from source to target to a single axis step, and a diagonal keeps
		/// only its y part. If Clamp caps each component at -1..1, source (2,2) and target (5,0)
		/// give delta (3,-2), then (1,-1), and return (0,-1). A source of IntVector2.zero returns
		/// zero at once.
		/// </summary>
		public IntVector2 GetSpawnDirection(IntVector2 sourcePosition, IntVector2 targetPosition)
		{
			if (sourcePosition == IntVector2.zero) return IntVector2.zero;

			var deltaPosition = targetPosition - sourcePosition;
			deltaPosition.Clamp(-1, 1);

			if (deltaPosition.x != 0 && deltaPosition.y != 0)
				deltaPosition.x = 0;

			return deltaPosition;
		}

		public int Width { get { return HasGrid ? grid.GetLength(0) : 0; } }
		public int Height { get { return HasGrid ? grid.GetLength(1) : 0; } }
		/// <summary>
		/// Counts only cells with no item at all, so cells holding blockers or clouds are not free.
		/// </summary>
		public int FreeCells
		{
			get
			{
				var freeCells = 0;
				var width = Width;
				var height = Height;
				for (int i = 0; i < width; i++)
				{
					for (int j = 0; j < height; j++)
					{
						if (grid[i, j].IsEmpty)
							freeCells++;
					}
				}
				return freeCells;
			}
		}
		/// <summary>
		/// Judges each non-empty cell by its first item only. A cell whose first item is a blocker
		/// or a cloud is skipped even if it holds other items, so FreeCells + UsedCells can be less
		/// than the total number of cells.
		/// </summary>
		public int UsedCells
		{
			get
			{
				var usedCells = 0;
				var width = Width;
				var height = Height;
				for (int i = 0; i < width; i++)
				{
					for (int j = 0; j < height; j++)
					{
						var cell = grid[i, j];
						if (!cell.IsEmpty && !cell[0].IsOfCategories("blocker", "clouds"))
							usedCells++;
					}
				}
				return usedCells;
			}
		}

		public bool HasGrid { get { return grid != null; } }

		/// <summary>
		/// Adds the item to every cell of each given rect, and AddToCell skips cells off the grid.
		/// At least one rect must contain the item's GridPosition, but this is checked only after
		/// all cells are filled, so when the exception is thrown the item stays in those cells.
		/// </summary>
		public void AddToCells(IsoItem isoItem, params GridMapRect[] gridMapRects)
		{
			bool containsItemPosition = false;
			var itemPosition = isoItem.GridPosition;
			foreach (var gridMapRect in gridMapRects)
			{
				if (!containsItemPosition && gridMapRect.Contains(itemPosition))
				{
					containsItemPosition = true;
				}

				for (int x = gridMapRect.x; x < gridMapRect.x + gridMapRect.width; x++)
				{
					for (int y = gridMapRect.y; y < gridMapRect.y + gridMapRect.height; y++)
					{
						var v = new IntVector2(x, y);
						AddToCell(v, isoItem);
					}
				}
			}

			if (!containsItemPosition)
				throw new Exception("No given rect contains the position of the iso item");
		}

		/// <summary>
		/// Cells outside the array bounds are ignored silently.
		/// </summary>
		public void AddToCell(IntVector2 cell, IsoItem isoItem)
		{
			if (cell.x >= grid.GetLowerBound(0) && cell.x <= grid.GetUpperBound(0) &&
				cell.y >= grid.GetLowerBound(1) && cell.y <= grid.GetUpperBound(1))
			{
				grid[cell.x, cell.y].AddIsoItem(isoItem);
			}
		}

		#region public methods

		// ----------------------
		// initialization methods
		// ----------------------
		public void Init(int sizeX, int sizeY)
		{
			// Both sizes must be at least 1. A fresh array replaces any earlier one, so items
			// recorded before a repeated Init are gone.
			if (sizeX <= 0 || sizeY <= 0)
				throw new ArgumentException("This class can't be initialized with a paramater >= 0");

			grid = new GridMapCell[sizeX, sizeY];
			for (int x = 0; x < sizeX; x++)
			{
				for (int y = 0; y < sizeY; y++)
				{
					grid[x, y] = new GridMapCell();
				}
			}
		}

		/// <summary>
		/// Only drops the array. Afterwards HasGrid is false, the size properties return 0, and
		/// methods that index grid fail until Init runs again.
		/// </summary>
		public void Dispose()
		{
			grid = null;
		}

		// ----------------------
		// general methods
		// ----------------------

		public bool IsIsoItemPlaceableAtPosition(IsoItem isoItem, IntVector2 gridPosition)
		{
			// Clouds and other items follow opposite rules over the footprint: a normal item fits
			// only if every cell can take it, and a cloud fits as soon as any one cell can. The
			// single test isCloud == canAdd covers both cases. A normal item returns false at its
			// first refusing cell, a cloud returns true at its first accepting cell, and finishing
			// the loop gives the opposite answer. A footprint cell off the grid returns false for
			// both.
			var isCloud = isoItem.IsCloud;
			var xStart = gridPosition.x;
			var xEnd = xStart + isoItem.Config.width;
			var yStart = gridPosition.y;
			var yEnd = yStart + isoItem.Config.height;
			for (int x = xStart; x < xEnd; x++)
			{
				for (int y = yStart; y < yEnd; y++)
				{
					if (!IsValidPosition(x, y))
					{
						return false;
					}

					var cell = grid[x, y];
					var canAdd = cell.CanAddItem(isoItem);
					if (isCloud == canAdd)
					{
						return isCloud;
					}
				}
			}
			return !isCloud;
		}

		/// <summary>
		/// Searches outward: first the start cell and its plus-shaped neighbours, then rectangle
		/// rings from distance (1,1), each axis growing by one per round until it reaches
		/// placementRegion. A ring is checked only while some axis is still below its limit, so
		/// placementRegion (3,2) checks rings (1,1) and (2,2) but never (3,2). If nothing fits,
		/// gridPosition comes back unchanged, whether or not the item fits there.
		/// </summary>
		public IntVector2 FindPlaceableSpotNear(IntVector2 gridPosition, IntVector2 placementRegion, IsoItem isoItemToPlace)
		{
			var itemPlacementPos = CheckSelfAndNeumanNeighborhood(gridPosition, isoItemToPlace);
			if (itemPlacementPos != IntVector2.zero) return itemPlacementPos;

			var region = IntVector2.one;

			while (region.x < placementRegion.x || region.y < placementRegion.y)
			{
				itemPlacementPos = CheckRectanglePerimeter(gridPosition, region, isoItemToPlace);

				if (itemPlacementPos != IntVector2.zero) return itemPlacementPos;

				if (region.x < placementRegion.x)
					region.x++;
				if (region.y < placementRegion.y)
					region.y++;
			}

			// we didn't find any spot, return base pos
			return gridPosition;
		}

		/// <summary>
		/// Checks gridPosition alone, then the column one cell above and below it, then the row one
		/// cell left and right (if up and right are unit steps along y and x). Returns zero when
		/// none of them fit.
		/// </summary>
		private IntVector2 CheckSelfAndNeumanNeighborhood(IntVector2 gridPosition, IsoItem itemToPlace)
		{
			var itemPlacementPos = CheckRectanglePerimeter(gridPosition, IntVector2.zero, itemToPlace);
			if (itemPlacementPos != IntVector2.zero) return itemPlacementPos;

			itemPlacementPos = CheckRectanglePerimeter(gridPosition, IntVector2.up, itemToPlace);
			if (itemPlacementPos != IntVector2.zero) return itemPlacementPos;

			itemPlacementPos = CheckRectanglePerimeter(gridPosition, IntVector2.right, itemToPlace);
			if (itemPlacementPos != IntVector2.zero) return itemPlacementPos;

			return IntVector2.zero;
		}

		/// <summary>
		/// Scans every cell, so the cost grows with the grid size rather than the item's size.
		/// </summary>
		public bool HasItem(IsoItem isoItem)
		{
			var height = grid.GetLength(1);
			var length = grid.GetLength(0);
			for (int w = 0; w < length; w++)
			{
				for (int h = 0; h < height; h++)
				{
					var cell = grid[w, h];
					if (cell.HasIsoItem(isoItem)) return true;
				}
			}
			return false;
		}

		public void AddItem(IsoItem isoItem)
		{
			var xStart = isoItem.GridPosition.x;
			var xEnd = xStart + isoItem.Config.width;

			var yStart = isoItem.GridPosition.y;
			var yEnd = yStart + isoItem.Config.height;

			// Cells past Width or Height are skipped, and negative positions are skipped as in
			// RemoveItem.
			for (int x = xStart; x < Width && x < xEnd; x++)
			{
				for (int y = yStart; y < Height && y < yEnd; y++)
				{
					if (x >= 0 && y >= 0)
						grid[x, y].AddIsoItem(isoItem);
				}
			}
		}

		/// <summary>
		/// Clears the footprint computed from the current GridPosition, so it must run before
		/// GridPosition changes, as MoveItemToDisplayedPosition does.
		/// </summary>
		public void RemoveItem(IsoItem isoItem)
		{
			var xStart = isoItem.GridPosition.x;
			var xEnd = xStart + isoItem.Config.width;

			var yStart = isoItem.GridPosition.y;
			var yEnd = yStart + isoItem.Config.height;

			for (int x = xStart; x < Width && x < xEnd; x++)
			{
				for (int y = yStart; y < Height && y < yEnd; y++)
				{
					if (x >= 0 && y >= 0)
					{
						grid[x, y].RemoveIsoItem(isoItem);
					}
				}
			}
		}

		/// <summary>
		/// Removes the first item found in that cell from its whole footprint, not just this cell.
		/// An empty or off-grid cell does nothing.
		/// </summary>
		public void RemoveItemFromCell(IntVector2 gridPosition)
		{
			var isoItem = GetItemAt(gridPosition.x, gridPosition.y);
			if (isoItem != null)
				RemoveItem(isoItem);
		}

		/// <summary>
		/// The old footprint is cleared only when the two positions differ. HasItem keeps an item
		/// that is already recorded from being added a second time when they are equal.
		/// </summary>
		public void MoveItemToDisplayedPosition(IsoItem isoItem)
		{
			if (isoItem.GridPosition != isoItem.DisplayedGridPosition)
				RemoveItem(isoItem);
			isoItem.GridPosition = isoItem.DisplayedGridPosition;
			if (!HasItem(isoItem)) AddItem(isoItem);
		}

		// ----------------------
		// access methods
		// ----------------------

		public IsoItem GetItemAt(IntVector2 gridPosition, int isoCategory = -1)
		{
			return GetItemAt(gridPosition.x, gridPosition.y, isoCategory);
		}

		/// <summary>
		/// A negative isoCategory returns the cell's first item; otherwise it returns the first
		/// item whose CategoryAsInt matches, or null. Off-grid and empty cells give null.
		/// </summary>
		public IsoItem GetItemAt(int x, int y, int isoCategory = -1)
		{
			if (!IsValidPosition(x, y)) return null;
			else
			{
				var grid = this.grid[x, y];
				if (grid.IsEmpty)
					return null;
				if (isoCategory <= -1)
					return grid[0];
				else
					return grid.Items.FirstOrDefault(it => it.Config.CategoryAsInt == isoCategory);
			}
		}

		/// <summary>
		/// Collects items that touch the footprint along an edge. Rows yStart - 1 and yEnd span
		/// only the item's own columns, while the rows it occupies reach one cell further left and
		/// right, so diagonal corners are left out. An item at (5,5) of size 2×1 checks (5,4),
		/// (6,4), (4,5) through (7,5), then (5,6) and (6,6). Cells that hold the item itself are
		/// skipped entirely, so items sharing those cells are not reported.
		/// </summary>
		public HashSet<IsoItem> GetNeighboursForItem(IsoItem isoItem)
		{

			var yStart = isoItem.GridPosition.y;
			var yEnd = yStart + isoItem.Config.height;

			HashSet<IsoItem> items = new HashSet<IsoItem>();
			for (int y = yStart - 1; y <= yEnd; y++)
			{
				int xStart = isoItem.GridPosition.x - 1;
				int xEnd = isoItem.GridPosition.x + isoItem.Config.width + 1;
				if (y < yStart || y == yEnd)
				{
					xStart = isoItem.GridPosition.x;
					xEnd = xStart + isoItem.Config.width;
				}

				for (int x = xStart; x < xEnd; x++)
				{
					if (!IsValidPosition(x, y))
						continue;
					var cell = grid[x, y];
					if (!cell.HasIsoItem(isoItem))
						items.UnionWith(cell.Items);
				}
			}

			return items;
		}

		/// <summary>
		/// Returns the footprint at DisplayedGridPosition widened by padding on every side.
		/// Clamp(v, 0, v) acts as max(v, 0), so only the lower edges are held at 0 and the upper
		/// edges may pass the grid size. An item at (0,3) of size 2×2 with padding 1 gives x 0..2
		/// and y 2..5, which is twelve cells.
		/// </summary>
		public List<IntVector2> GetIsoItemCellCoverage(IsoItem isoItem, int padding = 1)
		{
			var yStart = isoItem.DisplayedGridPosition.y;
			var yStartClamped = Mathf.Clamp(yStart - padding, 0, yStart - padding);
			var yEndClamped = yStart + isoItem.Config.height + padding;

			var xStart = isoItem.DisplayedGridPosition.x;
			var xStartClamped = Mathf.Clamp(xStart - padding, 0, xStart - padding);
			var xEndClamped = xStart + isoItem.Config.width + padding;

			var boundingBoxCells = new List<IntVector2>();
			for (int y = yStartClamped; y < yEndClamped; y++)
			{
				for (int x = xStartClamped; x < xEndClamped; x++)
				{
					boundingBoxCells.Add(new IntVector2(x, y));
				}
			}

			return boundingBoxCells;
		}

		/// <summary>
		/// The HashSet keeps an item that spans several cells from appearing more than once, and
		/// the list has no defined order. A null condition returns every item.
		/// </summary>
		public List<IsoItem> GetAllItems(Predicate<IsoItem> condition = null)
		{
			var items = new HashSet<IsoItem>();
			foreach (var cell in grid)
			{
				if (condition == null)
					items.UnionWith(cell.Items);
				else
				{
					foreach (var item in cell.Items)
					{
						if (condition(item)) items.Add(item);
					}
				}
			}
			return items.ToList();
		}
		#endregion
		#endregion
	}
}
