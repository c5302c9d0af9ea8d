/*
 * Decides which sprite, construction overlay and animation frames an island item's view shows.
 * Sprites come from the loader service and neighbours from the grid map. SwapIsoItemSprite is the
 * entry point: it checks whether the item is unbuilt or upgrading, gathers the matching sprite
 * data, and hands all three results to the item's view controller. Init must supply the overlay
 * library before any item that needs an overlay is swapped.
 */
using System.Linq;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.Island.IsoItems
{
	public class IsoItemSpriteRegistry : IIsoItemSpriteRegistry
	{
		[Inject] public IGridMapService gridMapService;
		[Inject] public IIsoItemViewControllerService isoItemViewControllerService;
		[Inject] public IIsoLoaderService isoLoaderService;
		[Inject] public IIslandModel islandModel;

		private IConstructionOverlayLibrary constructionOverlayLibrary;

		public void Init(IConstructionOverlayLibrary constructionSpritesLibrary)
		{
			this.constructionOverlayLibrary = constructionSpritesLibrary;
		}

		/// <summary>
		/// Returns null for a null item, an item without a config id, and clouds. With
		/// skipConnectableIndex set, a connectable item uses variant 0 whatever its neighbours are.
		/// </summary>
		public IsoItemSpriteData GetSpriteData(IsoItem isoItem, bool skipConnectableIndex = false)
		{
			if (HasSpriteFor(isoItem))
			{
				Sprite sprite;
				if (isoItem.IsConnectable)
				{
					int connectableIndex = skipConnectableIndex ? 0 : GetConnectableIndex(isoItem);
					sprite = isoLoaderService.GetSpriteForConnectable(isoItem.Config.id, connectableIndex);
				}
				else
				{
					sprite = isoLoaderService.GetSprite(isoItem.Config.id, isoItem.Level);
				}

				IsoItemSpriteData data = new IsoItemSpriteData();
				data.sprite = sprite;
				data.offset = GetSpriteOffset(sprite);

				return data;
			}
			return null;
		}

		private IsoItemSpriteData GetConstructionOverlaySpriteData(IsoItem isoItem)
		{
			var overlayType = ConstructionOverlayType.Construction;
			// Waiting-for-construction wins over upgrade when both conditions hold; otherwise the
			// plain construction overlay is used.
			if (UpgradableNeedsToBeConstructed(isoItem) || isoItem.IsMonument)
			{
				overlayType = ConstructionOverlayType.WaitingForConstruction;
			}
			else if (IsUpgradingOrUpgradingIsDone(isoItem))
			{
				overlayType = ConstructionOverlayType.Upgrade;
			}
			return constructionOverlayLibrary.GetOverlay(isoItem.Config.width, (int) overlayType);
		}

		private static bool UpgradableNeedsToBeConstructed(IsoItem isoItem)
		{
			return isoItem.NeedsConstruction && isoItem.IsUpgradeable;
		}

		private static bool IsUpgradingOrUpgradingIsDone(IsoItem isoItem)
		{
			return isoItem.HasUpgradeTimer && isoItem.IsUpgradeable;
		}

		private static bool NeedsConstructionOverlay(IsoItem isoItem)
		{
			// Level -1 marks an unbuilt item. Preview mode suppresses the overlay for such an
			// item, but an upgrade timer always brings one.
			return (!isoItem.IsInPreviewMode && isoItem.Level == -1) || isoItem.HasUpgradeTimer;
		}

		private static bool HasSpriteFor(IsoItem isoItem)
		{
			return IsValidIsoItem(isoItem) && !isoItem.IsCloud;
		}

		private static bool IsValidIsoItem(IsoItem isoItem)
		{
			return isoItem != null && isoItem.Config != null && !isoItem.Config.id.IsNullOrEmpty();
		}

		/// <summary>
		/// Builds a four-bit mask from same-id neighbours, leaving out the selected item, and
		/// compares each neighbour's grid position with this item's displayed position: smaller x
		/// adds 1, smaller y adds 2, larger x adds 4 and larger y adds 8. For example, neighbours
		/// at (x-1, y) and (x, y+1) give 1 + 8 = 9.
		/// </summary>
		public int GetConnectableIndex(IsoItem isoItem)
		{
			int connectableIndex = 0;
			if (isoItem != null)
			{
				IsoItem currentSelectedIsoItem = islandModel.SelectedIsoItem;

				var sameIso =
					gridMapService
						.GetNeighboursForItem(isoItem)
						.Where(iso => iso.Config.id == isoItem.Config.id && !ReferenceEquals(iso, currentSelectedIsoItem)).ToList();

				sameIso.ForEach(
					iso =>
					{
						int x = iso.GridPosition.x;
						int y = iso.GridPosition.y;

						int ox = isoItem.DisplayedGridPosition.x;
						int oy = isoItem.DisplayedGridPosition.y;

						if (x < ox)
							connectableIndex += 1;
						if (y < oy)
							connectableIndex += 2;
						if (x > ox)
							connectableIndex += 4;
						if (y > oy)
							connectableIndex += 8;
					}
				);
			}

			return connectableIndex;
		}

		private Vector3 GetSpriteOffset(Sprite sprite)
		{
			// A missing or unnamed sprite gets no offset instead of a lookup under an empty name.
			if (sprite == null || sprite.name.IsNullOrEmpty())
			{
				return Vector3.zero;
			}

			return isoLoaderService.GetSpriteOffset(sprite.name);
		}

		public void SwapIsoItemSprite(IsoItem isoItem)
		{
			if (IsValidIsoItem(isoItem))
			{
				var viewController = isoItemViewControllerService.GetViewController(isoItem);
				IsoItemSpriteData spriteData;
				IsoItemSpriteData constructionSpriteData = null;
				Sprite[] animationFrames = null;

				// Upgradeable items keep their own sprite and frames and get the overlay drawn on
				// top. Other items show the overlay alone, with its offset zeroed, in place of the
				// item sprite.
				if (NeedsConstructionOverlay(isoItem))
				{
					if (isoItem.IsUpgradeable)
					{
						spriteData = GetSpriteData(isoItem);
						animationFrames = GetAnimationFrames(isoItem);
						constructionSpriteData = GetConstructionOverlaySpriteData(isoItem);
					}
					else
					{
						spriteData = GetConstructionOverlaySpriteData(isoItem);
						spriteData.offset = Vector2.zero;
					}
				}
				else
				{
					spriteData = GetSpriteData(isoItem);
					animationFrames = GetAnimationFrames(isoItem);
				}

				// All three setters run on every swap, and they get null where no overlay or
				// frames apply.
				viewController.SetSprite(spriteData);
				viewController.SetConstructionSprite(constructionSpriteData);
				viewController.SetAnimationFrames(animationFrames);
			}
		}

		public Sprite[] GetAnimationFrames(IsoItem isoItem)
		{
			if (IsValidIsoItem(isoItem))
			{
				var frames = isoLoaderService.GetAnimationFrames(isoItem.Config.id, isoItem.Level);
				return frames;
			}
			return null;
		}
	}
}
