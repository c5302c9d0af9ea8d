/*
 * Gives each distinct atlas texture its own sorting layer. Project sorting layers are handed out
 * in order of first request, starting at index 3. Later requests with the same texture get the
 * same layer name.
 */
using UnityEngine;
using System.Collections.Generic;
using PearlsPeril;
using Alsanor.UnityFramework;

namespace PearlsPeril.Island
{
    public class SortingLayerManager
    {
        private const int layerIndexOffset = 3;

        private int layerIndex = 0;

        public SortingLayerManager()
        {

        }

        private Dictionary<int, int> textureIdToLayerIndexMap = new Dictionary<int, int>();

        public string GetSortingLayerForAtlas(Texture2D texture)
        {
            int id = texture.GetInstanceID();

            if (!textureIdToLayerIndexMap.ContainsKey(id))
            {
                // The post-increment advances layerIndex only for new textures: the first texture
                // gets 3 and the second gets 4.
                textureIdToLayerIndexMap[id] = layerIndex++ + layerIndexOffset;
            }

            // SortingLayer.layers is indexed directly, so any texture whose index passes the last
            // layer throws.
            return SortingLayer.layers[textureIdToLayerIndexMap[id]].name;
        }
    }
}
