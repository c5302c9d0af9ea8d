/*
 * Declares conversions among world, screen and grid positions, and the sorting order for a world
 * position or an IsoItem.
 */
namespace PearlsPeril.Island
{
    using UnityEngine;

    public interface IGridService
    {
        IntVector2 WorldToGridPosition(Vector3 worldPosition);
        IntVector2 ScreenToGridPosition(Vector3 screenPosition);
        /// <summary>
        /// Grid coordinates enter as floats here, so fractional grid positions can be mapped to
        /// world or screen space.
        /// </summary>
        Vector3 GridToWorldPosition(float gridX, float gridY);
        Vector2 GridToScreenPosition(float gridX, float gridY);
        Vector3 ScreenToWorldPosition(Vector2 screenPosition);
        int GetSortingOrderForPosition(Vector3 worldPosition);
        int GetSortingOrderForIsoItem(IsoItem isoItem);
    }
}
