/*
 * Forwards selection-marker commands to the SelectionMarkerView given in Init, which must run
 * before any other call. Select shows the marker for every item except clouds and monuments; the
 * other methods pass their arguments straight through to the view.
 */
using UnityEngine;

namespace PearlsPeril.Island
{
	public class SelectionMarkerViewController : ISelectionMarkerViewController
	{
		SelectionMarkerView selectionMarkerView;

		public void Init(SelectionMarkerView view)
		{
			this.selectionMarkerView = view;
		}

		public void Select(IsoItem isoItem)
		{
			//don't show marker on clouds or monument
			if(!isoItem.IsCloud && !isoItem.IsMonument)
			{
				this.selectionMarkerView.Activate(isoItem);
			}
		}

		public void Deselect()
		{
			this.selectionMarkerView.Deactivate();
		}

		public void SetPosition(Vector3 worldPosition)
		{
			this.selectionMarkerView.SetPosition(worldPosition);
		}

		public void SetSortingOrder(int sortingOrder)
		{
			this.selectionMarkerView.SetSortingOrder(sortingOrder);
		}

		public void SetPlaceable(SelectionMarkerView.PlaceableState placeableState)
		{
			this.selectionMarkerView.SetPlaceable(placeableState);
		}
	}
}
