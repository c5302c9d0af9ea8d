/*
 * Declares the island grid map. It gives the grid size and the free and used cell counts, adds and
 * removes items by cell, checks placement and searches for a free spot. It also looks up items by
 * position with an optional category, and returns neighbours, cell coverage and filtered item
 * lists. Init takes the grid size, and HasGrid reports whether a grid is present.
 */
namespace PearlsPeril.Island
{
    using System.Collections.Generic;
    using System;

    public interface IGridMapService
	{
        int Width { get; }
        int Height { get; }
        int FreeCells { get; }
        int UsedCells { get; }
        bool HasGrid { get; }

        void AddToCells(IsoItem isoItem, params GridMapRect[] gridMapRects);
        void AddToCell(IntVector2 cell, IsoItem isoItem);
        void Init(int sizeX, int sizeY);
        void Dispose();
        bool IsIsoItemPlaceableAtPosition(IsoItem isoItem, IntVector2 gridPosition);
        IntVector2 FindPlaceableSpotNear(IntVector2 gridPosition, IntVector2 placementRegion, IsoItem isoItemToPlace);
        bool HasItem(IsoItem isoItem);
        void AddItem(IsoItem isoItem);
        void RemoveItem(IsoItem isoItem);
        void RemoveItemFromCell(IntVector2 gridPosition);
        void MoveItemToDisplayedPosition(IsoItem isoItem);
        /// <summary>
        /// isoCategory defaults to -1 when omitted; the two overloads take the position either as
        /// an IntVector2 or as x and y.
        /// </summary>
        IsoItem GetItemAt(IntVector2 gridPosition, int isoCategory = -1);
        IsoItem GetItemAt(int x, int y, int isoCategory = -1);
        HashSet<IsoItem> GetNeighboursForItem(IsoItem isoItem);
        /// <summary>
        /// padding defaults to 1 when omitted.
        /// </summary>
        List<IntVector2> GetIsoItemCellCoverage(IsoItem isoItem, int padding=1);
        /// <summary>
        /// condition defaults to null when omitted.
        /// </summary>
        List<IsoItem> GetAllItems(Predicate<IsoItem> condition = null);
        IntVector2 GetSpawnDirection(IntVector2 sourcePosition, IntVector2 targetPosition);
	}
}
