/*
 * Instantiates the view for an IsoItem, using the monument or cloud prefab by config category and
 * the generic item prefab otherwise. The new view is parented, named, subscribed to the item's
 * events, positioned and moved onto the iso_items layer for its category. The item's Selected and
 * Center events both also go to the shared BCenterSelection, so selecting or centering an item can
 * pan the view.
 */
namespace PearlsPeril.Island
{
	using PearlsPeril.Shared;
	using UnityEngine;

	public class IsoItemViewFactory : MonoBehaviour
	{
		[SerializeField]
		private Transform isoItemsHolder;

		[SerializeField]
		private IsoItemView itemPrefab;

		[SerializeField]
		private IsoCloudView cloudPrefab;

		[SerializeField]
		private IsoMonumentView monumentPrefab;

		[SerializeField]
		private BCenterSelection centerSelectionBehaviour;

		public IsoItemView CreateGameObject(IsoItem item)
		{
			IsoItemView prefabs = itemPrefab;
			if (item.Config.category == "monuments")
			{
				prefabs = monumentPrefab;
			}
			else if (item.Config.category == "clouds")
			{
				prefabs = cloudPrefab;
			}

			IsoItemView itemView = Instantiate(prefabs);
			itemView.transform.SetParent(isoItemsHolder);
			itemView.UpdateName(item);
			SetupEvents(item, itemView);

			if (item.Config.category == "clouds")
			{
				item.IsSelectable = item.IsSelectable;
				((IsoCloudView)itemView).Coordinates = item.GridPosition;
			}

			itemView.SetDisplayedPosition(item);
			// Example: a category that IsoCategory maps to 3 uses the layer named iso_items_3.
			// Start runs later and records this layer as the view's non-outline layer.
			itemView.gameObject.SetLayerRecursively(LayerMask.NameToLayer(string.Format("iso_items_{0}",
				IsoCategory.CategoryNameToInt(item.Config.category))));

			item.Selected += centerSelectionBehaviour.HandleItemSelected;
			item.Center += centerSelectionBehaviour.HandleItemSelected;

			return itemView;
		}

		private void SetupEvents(IsoItem item, IsoItemView itemView)
		{
			item.DisplayedPositionChanged += itemView.SetDisplayedPosition;
			item.Selected += itemView.Select;
			item.Hovered += itemView.Hover;
			item.Destroyed += itemView.Destroy;
			item.UpgradeStarted += itemView.HandleUpgrade;
			item.GridPositionChanged += itemView.HandleGridPositionChanged;
			item.SelectableChanged += itemView.HandleIsSelectableChanged;
			item.NeighbourUpdated += itemView.HandleNeighbourUpdated;
			item.StateChanged += itemView.HandleStateChanged;
			item.PlaceableChanged += itemView.HandlePlaceableChanged;
			item.DraggedChanged += itemView.HandleDraggedChanged;
		}
	}
}
