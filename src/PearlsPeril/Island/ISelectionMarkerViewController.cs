/*
 * Declares control of a selection marker: Init takes the SelectionMarkerView, and the other calls
 * select or deselect an IsoItem and set the marker's position, sorting order and placeable state.
 */
using UnityEngine;

namespace PearlsPeril.Island
{
    public interface ISelectionMarkerViewController
    {
        void Init(SelectionMarkerView view);
        void Select(IsoItem isoItem);
        void Deselect();
        void SetPosition(Vector3 worldPosition);
        void SetSortingOrder(int sortingOrder);
        void SetPlaceable(SelectionMarkerView.PlaceableState placeableState);
    }
}
