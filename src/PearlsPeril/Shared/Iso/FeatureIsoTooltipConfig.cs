/*
 * Abstract base from which a tooltip reads its prefab and vertical offset, both set in the
 * inspector; subclasses may override Setup and the visibility flag.
 */
using UnityEngine;

namespace PearlsPeril.Shared.Iso
{
    public abstract class FeatureIsoTooltipConfig : ContextBehaviour
    {
        [SerializeField]
        private GameObject tooltipPrefab;

        [SerializeField]
        private int offsetY;

        public virtual bool IsVisible { get; private set; }

        public GameObject TooltipPrefab
        {
            get { return tooltipPrefab;  }
        }

        public int OffsetY
        {
            get { return offsetY;  }
        }

        protected virtual void Awake() { }

        public virtual void Setup() { }
    }
}
