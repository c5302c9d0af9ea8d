/*
 * Declares an item popup panel: its current IsoItem, a selection handler that takes a flag and an
 * item, clearing, world positioning and a placeable flag.
 */
namespace PearlsPeril.Island
{
    using UnityEngine;

    public interface IIsoPopupPanel
    {
        IsoItem Item { get; }
        void HandleItemSelected(bool isSelected, IsoItem isoItem);
        void Clear();
        void SetPosition(Vector3 worldPosition);
        void SetPlaceable(bool placeable);
    }
}
