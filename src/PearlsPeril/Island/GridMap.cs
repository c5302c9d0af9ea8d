/*
 * Keeps a 2D array of cells, each listing the items that cover it. An item covers a width × height
 * rectangle starting at its GridPosition. Placement checks, a ring-by-ring search for a free spot,
 * and neighbour and area queries all read this array. AddItem subscribes RemoveItem to the item's
 * Destroyed event, so a destroyed item leaves every cell it covered.
 */
using System.Linq;
using UnityEngine;
using System.Collections.Generic;
using System;
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using Alsanor.UnityFramework;

namespace PearlsPeril.Island
{
	public class GridMap : AService
	{
        /// <summary>
        /// Indexed as [x, y]. Width is dimension 0 and Height is dimension 1, fixed by the
        /// constructor's size.
        /// </summary>
        private GridMapCell[,] grid;

        public GridMap(IntVector2 gridSize)
        {
            Init(gridSize);
        }
		
		public int Width { get { return grid.GetLength(0); } }
		public int Height { get { return grid.GetLength(1); } }

		public virtual bool IsItemPlaceableAtPosition(IsoItem item, IntVector2 gridPosition)
		{
            // Clouds follow a looser rule than other items; all other categories need every
            // covered cell to be free.
            if (item.Config.category == "clouds")
            {
                return IsCloudPlaceableAtPosition(item, gridPosition);
            }
            return IsDecorationPlaceableAtPosition(item, gridPosition);
		}
		public void AddToCell(IntVector2 cell, IsoItem item)
        {
            grid[cell.x,cell.y].AddIsoItem(item);
        }

        private void Init(IntVector2 gridSize)
        {
            grid = new GridMapCell[gridSize.x, gridSize.y];

            for (int x = 0; x < gridSize.x; x++)
            {
                for (int y = 0; y < gridSize.y; y++)
                {
                    grid[x, y] = new GridMapCell(x, y);
                }
            }
        }

        /// <summary>
        /// Every covered cell must be on the grid and accept the item. A zero width or height means
        /// no cell is checked, and the result is true.
        /// </summary>
        private bool IsDecorationPlaceableAtPosition(IsoItem item, IntVector2 gridPosition)
        {
            for (int x = gridPosition.x; x < gridPosition.x + item.Config.width; x++)
            {
                for (int y = gridPosition.y; y < gridPosition.y + item.Config.height; y++)
                {
                    if (!IsValidPosition(x, y))
                    {
                        return false;
                    }
                        
                    var cell = grid[x, y];
                    
                    if (!cell.CanAddItem(item))
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Scans column by column and stops at the first cell reached. That cell's acceptance gives
        /// true. An off-grid cell reached before any accepting cell gives false.
        /// </summary>
        private bool IsCloudPlaceableAtPosition(IsoItem item, IntVector2 gridPosition)
        {
            for (int x = gridPosition.x; x < gridPosition.x + item.Config.width; x++)
            {
                for (int y = gridPosition.y; y < gridPosition.y + item.Config.height; y++)
                {
                    if (!IsValidPosition(x, y))
                    {
                        return false;
                    }
                        
                    var cell = grid[x, y];

                    if (cell.CanAddItem(item))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Checks rings of growing size around gridPosition and returns the first placeable spot.
        /// Each axis grows by one per pass until it reaches the region size. The loop stops once
        /// both axes are full, before that last ring is checked. For region (2, 1), only distances
        /// (0, 0) and (1, 1) are tried. If nothing is found, gridPosition itself is returned. A
        /// result of IntVector2.zero from the ring check is treated as no spot.
        /// </summary>
        public IntVector2 FindPlaceableSpotNear(IntVector2 gridPosition, IntVector2 placementRegion, IsoItem itemToPlace)
        {
            var distFromOrigX = 0;
            var distFromOrigY = 0;

            while (distFromOrigX < placementRegion.x || distFromOrigY < placementRegion.y)
            {
                var nextSpot = CheckRectanglePerim(gridPosition, distFromOrigX, distFromOrigY, itemToPlace);
                if (nextSpot != IntVector2.zero)
                {
                    return nextSpot;
                }
                else
                {
                    if(distFromOrigX < placementRegion.x)
                    {
                        distFromOrigX++;
                    }
                    if(distFromOrigY < placementRegion.y)
                    {
                        distFromOrigY++;
                    }
                }
            }

            return gridPosition;
        }

        // checks the perimeter of a rectangle and returns the first free spot
        private IntVector2 CheckRectanglePerim(IntVector2 gridPosition, int distFromOrigX, int distFromOrigY, IsoItem itemToPlace)
        {
            // The rectangle spans x1..x2 and y2..y1. At distance 0 it is the single cell
            // gridPosition.
            var x1 = gridPosition.x - distFromOrigX;
            var x2 = gridPosition.x + distFromOrigX;

            var y1 = gridPosition.y + distFromOrigY;
            var y2 = gridPosition.y - distFromOrigY; 

            // Walks the left edge upward, the top edge rightward, the right edge downward, then
            // the bottom edge leftward. The loop bounds skip the corners already visited. Around
            // (5, 5) at distance 1 it checks (4,4), (4,5), (4,6), (5,6), (6,6), (6,5), (6,4),
            // (5,4), each once.
            for (int y = y2; y <= y1; y++)
            {
                var pos = new IntVector2(x1, y);
                if (IsDecorationPlaceableAtPosition(itemToPlace, pos))
                {
                    return pos;
                }
            }

            for (int x = x1 + 1; x <= x2; x++)
            {
                var pos = new IntVector2(x, y1);
                if (IsDecorationPlaceableAtPosition(itemToPlace, pos))
                {
                    return pos;
                }
            }

             for (int y = y1 - 1; y >= y2 ; y--)
            {
                var pos = new IntVector2(x2, y);
                if (IsDecorationPlaceableAtPosition(itemToPlace, pos))
                {
                    return pos;
                }
            }

            for (int x = x2 - 1; x >= x1 + 1; x--)
            {
                var pos = new IntVector2(x, y2);
                if (IsDecorationPlaceableAtPosition(itemToPlace, pos))
                {
                    return pos;
                }
            }

            return IntVector2.zero;
        }

        /// <summary>
        /// Scans every cell of the grid, so its cost grows with the grid area.
        /// </summary>
        public bool HasItem(IsoItem item)
        {
            for (int x = 0; x < grid.GetLength(0); x++)
            {
                for (int y = 0; y < grid.GetLength(1); y++)
                {
                    var cell = grid[x, y];
                    foreach (var it in cell.items)
                    {
                        if (it == item)
                        {
                            return true;
                        }   
                    }
                }
            }
            return false;
        }

        public virtual void AddItem(IsoItem item)
        {
            // Only the upper edges are clipped to the grid, so GridPosition must not be negative.
            for (var x = item.GridPosition.x; x < Width && x < item.GridPosition.x + item.Config.width; x++)
            {
                for (var y = item.GridPosition.y; y < Height && y < item.GridPosition.y + item.Config.height; y++)
                {
                    grid[x, y].AddIsoItem(item);
                }
            }

            item.Destroyed += RemoveItem;
        }

        /// <summary>
        /// Uses the current GridPosition, so it must run before GridPosition changes, or the old
        /// cells keep the item.
        /// </summary>
        public virtual void RemoveItem(IsoItem item)
        {
            for (var x = item.GridPosition.x; x < Width && x < item.GridPosition.x + item.Config.width; x++)
            {
                for (var y = item.GridPosition.y; y < Height && y < item.GridPosition.y + item.Config.height; y++)
                {
                    grid[x, y].RemoveIsoItem(item);
                }
            }

            item.Destroyed -= RemoveItem;
        }

        public virtual void RemoveItemAt(IntVector2 gridPosition)
        {
            // Removes the first item listed at that cell, even if the cell holds several.
            var item = GetItemAt(gridPosition.x, gridPosition.y);
            RemoveItem(item);
        }

        public virtual void MoveItemToDisplayedPosition(IsoItem item)
        {
            // Removes the item from its old cells before GridPosition is overwritten. The HasItem
            // check stops a second add when the position did not change.
            if (item.GridPosition != item.DisplayedGridPosition)
            {
                RemoveItem(item);
            }

            item.GridPosition = item.DisplayedGridPosition;
            
            if (!HasItem(item))
            {
                AddItem(item);
            }
        }

		/// <summary>
		/// A category of -1 means any category; otherwise the first item with that category is
		/// returned. Off-grid and empty cells give null.
		/// </summary>
		public virtual IsoItem GetItemAt(int x, int y, int category = -1)
		{
            if (IsValidPosition(x, y))
            {
                var cell = grid[x, y];

                if (cell.IsEmpty)
                {
                    return null;
                }
                
                if (category > -1)
                {
                    return cell.items.FirstOrDefault(it => it.Config.CategoryInt() == category);
                }

                return cell.items[0];
            }

            return null;
		}

		/// <summary>
		/// The rows just above and below the footprint span only its own columns, so diagonal cells
		/// are left out. The middle rows extend one column to each side. Cells holding the item
		/// itself are skipped. This also leaves out other items that share a footprint cell. For a
		/// 1×1 item at (3, 3), the cells checked are (3,2), (2,3), (4,3) and (3,4).
		/// </summary>
		public virtual HashSet<IsoItem> GetNeighboursForItem(IsoItem item)
        {
            var neighbours = new HashSet<IsoItem>();

            for (var y = item.GridPosition.y - 1; y <= item.GridPosition.y + item.Config.height; y++)
            {
                var x = item.GridPosition.x - 1;
                var max = item.GridPosition.x + item.Config.width + 1;

                if (y < item.GridPosition.y || y == item.GridPosition.y + item.Config.height)
                {
                    x = item.GridPosition.x;
                    max = x + item.Config.width;
                }

                for (; x < max; x++)
                {
                    if (IsValidPosition(x, y))
                    {
                        var cell = grid[x, y];
                        if (!cell.items.Contains(item))
                        {
                            neighbours.UnionWith(cell.items);
                        }
                    }
                }    
            }

            return neighbours;
        }

		/// <summary>
		/// Unlike the neighbour query, this includes corners and off-grid positions, and it uses
		/// DisplayedGridPosition. A 1×1 item at (3, 3) gives the 9 positions from (2,2) to (4,4).
		/// </summary>
		public virtual List<IntVector2> GetCoveredAreaPlusOne(IsoItem item)
		{
            var areaList = new List<IntVector2>();
            
            for (var y = item.DisplayedGridPosition.y - 1; y <= item.DisplayedGridPosition.y + item.Config.height; y++)
            {
                for (var x = item.DisplayedGridPosition.x - 1; x < item.DisplayedGridPosition.x + item.Config.width + 1; x++)
                {
                    areaList.Add(new IntVector2(x, y));
                }
            }
            return areaList;
		}

		public virtual List<IsoItem> GetAllItems(Predicate<IsoItem> condition = null)
        {
            // The HashSet lists an item that covers several cells only once. With no condition,
            // every item is returned.
            var items = new HashSet<IsoItem>();
            foreach (var cell in grid)
            {
                items.UnionWith(cell.items.Where(i => condition == null || condition(i)));
            }
            
            return items.ToList();
        }

        private bool IsValidPosition(int x, int y)
        {
            return x >= 0 
                && x < Width 
                && y >= 0
                && y < Height;
        }

		private void UpdateNeighbours(HashSet<IsoItem> neighbours)
        {
            foreach (var neighbour in neighbours)
            {
                neighbour.HandleNeighbourUpdated();
            }
        }

		/// <summary>
		/// Neighbours are found from the item's current GridPosition, so this should run after the
		/// grid reflects the item's placement.
		/// </summary>
		public void UpdateNeighboursForItem(IsoItem item)
        {
            var neighbours = GetNeighboursForItem(item);
            UpdateNeighbours(neighbours);
        }
    }
}
