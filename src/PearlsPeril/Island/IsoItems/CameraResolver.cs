/*
 * Lazily resolves the main camera and, from it, the EdgeScrollBehaviour and PositionClamper
 * components. Each is cached and fetched again once the cached Unity object has been destroyed.
 */
using UnityEngine;

namespace PearlsPeril.Island.IsoItems
{
    public class CameraResolver : ICameraResolver
    {
        private Camera camera;
        private PositionClamper positionClamper;
        private EdgeScrollBehaviour edgeScrollBehaviour;

        public Camera Camera
        {
            get
            {
                // Unity's overloaded bool check catches a destroyed camera, which the plain null
                // check alone does not.
                if (camera == null || !camera)
                    camera = Camera.main;

                return camera;
            }
        }

        public void ToggleEdgeScroll(bool enable)
        {
            // The component is fetched only when missing or destroyed. If the camera has no
            // EdgeScrollBehaviour, the next line throws.
            if (!edgeScrollBehaviour)
                edgeScrollBehaviour = Camera.GetComponent<EdgeScrollBehaviour>();

            edgeScrollBehaviour.enabled = enable;
        }

        private PositionClamper PositionClamper
        {
            get
            {
                if (positionClamper == null || !positionClamper)
                    positionClamper = Camera.GetComponent<PositionClamper>();

                return positionClamper;
            }
        }

        public Vector3 ClampPosition(Vector3 position)
        {
            return PositionClamper.Clamp(position);
        }
    }
}
