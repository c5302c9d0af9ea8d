/*
 * Builds IsoItem instances and registers them on the grid map. Every creation path that takes a
 * position goes through the private CreateIsoItem overload, which sets both the logical and the
 * displayed grid position, the level and connectability, and then calls AddToGrid. AddToGrid adds
 * the item only where the grid map allows it or when the item is a monument. An item whose config
 * id equals the castle id is added to two fixed areas instead. An item that cannot be placed is
 * still returned, just not registered on the grid.
 */
using PearlsPeril.GameState;
using PearlsPeril.Shared;
using Alsanor.MinMVC;

namespace PearlsPeril.Island
{
	public class IsoItemFactory : IIsoItemFactory
	{
		const int BLOCKER_SIZE = 1;

		const int CASTLE_ID = 1001;

		/// <summary>
		/// String form of the castle id, because the config id it is compared with is a string.
		/// </summary>
		readonly string castleIdAsString;

		#region Injected services

		[Inject]
		public IGridMapService gridMapService;

		[Inject]
		public IIsoLoaderService isoLoaderService;

		[Inject]
		public IRegionManager regionManager;

		#endregion

		public IsoItemFactory()
		{
			castleIdAsString = CASTLE_ID.ToString();
		}
			
		public IsoItem CreateIsoItemPreview(IsoItemConfig config, IntVector2 gridPosition)
		{
			// A preview starts at level 0 and is added to the grid like any other item.
			var isoItem = CreateIsoItem(config, gridPosition, level: 0);
			AddToGrid(isoItem);
			return isoItem;
		}

		public IsoItem CreateIsoItemFromSave(IsoItemSaveData savedItem)
		{
			var id = savedItem.type_id.ToString();
			IsoItemConfig config;
			// Returns null when the saved type id has no loaded config, so callers must handle a
			// missing item.
			if (isoLoaderService.TryGetConfigById(id, out config))
			{
				var gridPosition = new IntVector2(savedItem.x, savedItem.y);
				var isoItem = CreateIsoItem(config, gridPosition, savedItem.level);
				isoItem.DisplayedGridPosition = gridPosition;
				AddToGrid(isoItem);
				return isoItem;
			}

			return null;
		}

		public IsoItem CreateIsoItemCloud(IntVector2 gridPosition)
		{
			// Clouds use an ad hoc 5x5 config with only a category set, so their config has no id.
			var config = new IsoItemConfig
			{
				category = "clouds",
				width = 5,
				height = 5
			};
			var isoItem = CreateIsoItem(config, gridPosition, level: 0);
			// Selectability is computed once, at creation, from the region manager.
			isoItem.IsCloudSelectable = regionManager.IsRegionForItemSelectable(isoItem);
			AddToGrid(isoItem);
			return isoItem;
		}

		public IsoItem CreateIsoItemBlocker(IntVector2 gridPosition)
		{
			var config = new IsoItemConfig
				{
				category = "blocker",
				width = BLOCKER_SIZE,
				height = BLOCKER_SIZE
				};
			var isoItem = CreateIsoItem(config, gridPosition, level: 0);
			AddToGrid(isoItem);
			return isoItem;
		}

		IsoItem CreateIsoItem(IsoItemConfig config, IntVector2 gridPosition, int level)
		{
			var isoItem = CreateIsoItem(config);
			isoItem.DisplayedGridPosition = isoItem.GridPosition = gridPosition;
			isoItem.Level = level;
			isoItem.IsConnectable = isoLoaderService.IsItemConnectable(isoItem.Config);
			return isoItem;
		}

		/// <summary>
		/// Bare construction with no position, level or grid registration.
		/// </summary>
		public IsoItem CreateIsoItem(IsoItemConfig config)
		{
			return new IsoItem(config);
		}

		void AddToGrid(IsoItem isoItem)
		{
			// Monuments skip the placeability check and are always added.
			if (gridMapService.IsIsoItemPlaceableAtPosition(isoItem, isoItem.GridPosition) || isoItem.IsMonument)
			{
				if (isoItem.Config.id == castleIdAsString)
				{
					AddCastleMonumentToMap(isoItem);
				}
				else
				{
					gridMapService.AddItem(isoItem);
				}
			}
		}

		void AddCastleMonumentToMap(IsoItem isoItem)
		{
			// Two fixed rectangles are handed to the grid map together; the cells they cover are
			// decided by GridMapRect and AddToCells.
			var castleArea = new GridMapRect(1, 29, 3, 3);
			var monumentArea = new GridMapRect(5, 25, 5, 5);
			gridMapService.AddToCells(isoItem, castleArea, monumentArea);
		}
	}
}
