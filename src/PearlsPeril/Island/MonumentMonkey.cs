/*
 * Replaces the monument when one of two regions unlocks: region (5,1) gets type 1001, region (2,3)
 * gets type 1000, and other regions are ignored. The old item at the region's grid position is
 * removed from the grid map and destroyed first. The new item is then built from fresh save data
 * at level -1, set to Default and added with its prestige.
 */
namespace PearlsPeril.Island
{
	using MinMVC;
	using PearlsPeril.GameState;

	public class MonumentMonkey
	{
		[Inject]
		public GridMapService gridMap;

		[Inject]
		public IsoFactoryService isoFactory;

		[Inject]
		public IsoItemManager isoItems;

		public void HandleRegionUnlocked(IntVector2 region)
		{
			if (region == new IntVector2(5, 1))
			{
				ReplaceMonument(region, 1001);
			}
			else if (region == new IntVector2(2, 3))
			{
				ReplaceMonument(region, 1000);
			}
		}

		private void ReplaceMonument(IntVector2 region, int id)
		{
			IntVector2 gridPos = RegionManager.RegionToGridPosition(region);
			RemoveOld(gridPos);
			CreateNew(gridPos, id);
		}

		private void RemoveOld(IntVector2 gridPos)
		{
			IsoItem old = gridMap.GetItemAt(gridPos.x, gridPos.y, -1);
			gridMap.RemoveItem(old);
			old.Destroy();
		}

		private void CreateNew(IntVector2 gridPos, int id)
		{
			IsoItemSaveData isoItem = new IsoItemSaveData();
			isoItem.type_id = id;
			isoItem.x = gridPos.x;
			isoItem.y = gridPos.y;
			isoItem.level = -1;
			IsoItem cItem = isoFactory.CreateItemFromSave(isoItem);
			cItem.State = IsoItemState.Default;
			isoItems.Add(isoItem, cItem.GetPrestige());
		}
	}
}
