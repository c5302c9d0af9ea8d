/*
 * Subclasses ASceneRoot only to override OnDestroy with an empty body, so the base OnDestroy does
 * not run.
 */
using UnityEngine;

namespace PearlsPeril.Island
{
    public class CollectionsUnlockUIRoot : ASceneRoot
    {
        public CollectionsUnlockUIRoot() : base()
        {
        }

        protected override void OnDestroy()
        {
        }
    }
}
