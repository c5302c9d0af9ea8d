/*
 * Holds the zoom level as a value clamped to 0..1 and broadcasts each change through OnZoom.
 */
using UnityEngine;
using Alsanor.Signals;

namespace PearlsPeril.Island
{
    public class ZoomModel
    {
        private float currentZoom;

        public ZoomModel()
        {
            OnZoom = new PPSignal<float>();
        }

        public PPSignal<float> OnZoom { get; private set; }

        public float CurrentZoom
        {
            get { return currentZoom; }
            set { currentZoom = Mathf.Clamp(value, 0, 1); }
        }

        public void ZoomTo(float zoom)
        {
            CurrentZoom = zoom;
            // Dispatches the clamped value, even when clamping left it unchanged.
            OnZoom.Dispatch(CurrentZoom);
        }


        public void ZoomBy(float delta)
        {
            // A positive delta lowers the value. For example, 0.5 with a delta of 0.02 becomes
            // 0.48.
            ZoomTo(CurrentZoom - delta);
        }
    }
}
