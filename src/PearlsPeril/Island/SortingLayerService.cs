/*
 * Gives each distinct atlas texture its own sorting layer number, counting up from 1 and keyed by
 * Unity instance id. Reset clears the map and restarts the numbering.
 */
using System.Collections.Generic;
using UnityEngine;

namespace PearlsPeril.Island
{
    public class SortingLayerService : ISortingLayerService
    {
        private int layerIndex;
        private readonly Dictionary<int, int> textureIdToLayerIndexMap = new Dictionary<int, int>();


        public int GetSortingLayerForAtlas(Texture2D texture)
        {
            var id = texture.GetInstanceID();

            // A texture seen for the first time takes the next number, so the first three atlases
            // get 1, 2 and 3. A repeated texture returns its stored number.
            if (!textureIdToLayerIndexMap.ContainsKey(id))
            {
                layerIndex++;
                textureIdToLayerIndexMap[id] = layerIndex;
            }

            return textureIdToLayerIndexMap[id];
        }


        public void Reset()
        {
            layerIndex = 0;
            textureIdToLayerIndexMap.Clear();
        }
    }
}
