/*
 * Declares a lookup of the sorting layer for an atlas texture, with a Reset call.
 */
namespace PearlsPeril.Island
{
    using UnityEngine;

    public interface ISortingLayerService
    {
        int GetSortingLayerForAtlas(Texture2D texture);
        void Reset();
    }
}
