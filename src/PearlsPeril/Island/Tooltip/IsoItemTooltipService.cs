/*
 * Passes selection and placement state for iso items on to the island's iso UI controller. Init
 * must supply that controller before Select, Deselect or SetPlaceable is used. Select also moves
 * the tooltip to the world position that the item's view controller reports.
 */
using PearlsPeril.Island.IsoItems;
using UnityEngine;
using Alsanor.MinMVC;

namespace PearlsPeril.Island.Tooltip {
	public class IsoItemTooltipService : IIsoItemTooltipService {
		
		[Inject]
		public IIsoItemViewControllerService isoItemViewControllerService;

		private IslandIsoUIController islandIsoUiController;

		public void Init( IslandIsoUIController viewController ) {
			islandIsoUiController = viewController;
		}

		public void Select(IsoItem isoItem) {
			islandIsoUiController.HandleItemSelected(true, isoItem);
			Vector2 worldPosition = isoItemViewControllerService.GetViewController(isoItem).GetToolTipPosition();
			islandIsoUiController.SetPosition(worldPosition);

		}

		public void Deselect( IsoItem isoItem ) {
			islandIsoUiController.HandleItemSelected(false, isoItem);
		}
		
		public void SetPlaceable(bool placeable) {
			islandIsoUiController.SetPlaceable(placeable);
		}

	}
}
