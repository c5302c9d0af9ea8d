/*
 * Checks whether every part of a complete item appears in the list of found parts.
 */
using System.Collections.Generic;
using System.Linq;

namespace PearlsPeril.AdvScene
{
    public static class AdvSceneExtensions
    {
        public static bool IsComplete(this AssetBundleAdvSceneCompleteItem completeItem, List<AssetBundleAdvObject> allFoundParts)
        {
            return completeItem.parts.All(p => allFoundParts.Contains(p));
        }
    }
}
