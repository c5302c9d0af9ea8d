/*
 * Keeps a second camera aligned with the scene camera named "HO_SCENE_CAMERA" and renders it by
 * hand each frame with the "Sprites/Default" shader, for the hint outline effect. Awake looks up
 * the shader and this object's camera and tries to find the scene camera; Start tries again if it
 * was missing. Finding it also adds the "outline" layer to the scene camera's culling mask. Until
 * it is found, LateUpdate logs a warning and renders nothing.
 */
using static PearlsPeril.Shared.PPAdapters;
using UnityEngine;

namespace PearlsPeril.GameScenes
{
    public class HintEffectsCameraController : MonoBehaviour
    {
        private Camera mainCamera;
        private Camera hintRendTexCamera;
        private Shader defaultSpriteShader;
        /// <summary>
        /// Stays true until InitMainCamera finds the scene camera, and gates all rendering in
        /// LateUpdate.
        /// </summary>
        private bool mainCameraNotSetup = true;

        private void Awake()
        {
            defaultSpriteShader         = Shader.Find("Sprites/Default");
            hintRendTexCamera           = transform.GetComponent<Camera>();
            InitMainCamera();
            // The camera component is kept disabled so it never renders on its own; RenderWithShader
            // in LateUpdate still draws it.
            hintRendTexCamera.enabled = false;
        }

        void Start()
        {
            // The scene camera may be created after this Awake runs, so Start tries once more; if
            // it is still missing, LateUpdate warns on every frame.
            if (mainCameraNotSetup)
            {
               InitMainCamera();
            }
        }

        private void LateUpdate()
        {
            if (mainCameraNotSetup)
            {
                Logs.Get<HintEffectsCameraController>().Warn("Hint Camera Controller: Can't render from Hint camera, main camera not setup");
                return;
            }
            
            UpdateOutlineCameraProperties();
            hintRendTexCamera.RenderWithShader(defaultSpriteShader, null);
        }

        private void UpdateOutlineCameraProperties()
        {
            // Only position, aspect and orthographic size are copied, so both cameras frame the
            // same area; rotation is left as set on this object.
            transform.position              = mainCamera.transform.position;
            hintRendTexCamera.aspect        = mainCamera.aspect;
            hintRendTexCamera.orthographicSize = mainCamera.orthographicSize;
        }

        private void InitMainCamera()
        {
            // If the scene camera is absent, nothing is set and the flag stays true.
            if (GameObject.Find("HO_SCENE_CAMERA") == null)
            {
                return;
            }
                
            mainCamera                      = GameObject.Find(@"HO_SCENE_CAMERA").GetComponent<Camera>();
            // OR-ing in the layer bit adds "outline" to the scene camera's mask without removing
            // any layers it already draws.
            mainCamera.cullingMask          |= 1 << LayerMask.NameToLayer(@"outline");
            mainCameraNotSetup              = false;
        }
    }
}
