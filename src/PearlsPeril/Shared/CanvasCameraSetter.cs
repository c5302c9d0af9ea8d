/*
 * Gives the attached canvas a camera each time it is enabled: it keeps the assigned camera if that
 * one is active, otherwise picks the first active scene camera that renders this object's layer,
 * otherwise creates an orthographic camera for that layer next to the canvas.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace PearlsPeril.Shared
{
  [RequireComponent(typeof(Canvas))]
  public class CanvasCameraSetter : MonoBehaviour
  {
    [SerializeField] float depth;
    Canvas canvas;

    [SerializeField] float orthographicSize = 640f;

    void Awake()
    {
      canvas = GetComponent<Canvas>();
    }

    void OnEnable()
    {
      if (canvas.worldCamera == null || !canvas.worldCamera.gameObject.activeInHierarchy)
      {
        Camera foundCamera = FindCamera();
        if (!foundCamera)
        {
          foundCamera = CreateCamera();
        }

        canvas.worldCamera = foundCamera;
      }
    }

    Camera FindCamera()
    {
      Camera[] cameras = FindObjectsOfType<Camera>();
      // Builds a one-bit mask for this object's layer; for example, layer 5 gives 32, and a camera
      // matches only if its culling mask has that bit set.
      int layer = 1 << gameObject.layer;
      return cameras.FirstOrDefault(c => c.gameObject.activeInHierarchy && (c.cullingMask & layer) == layer);
    }

    Camera CreateCamera()
    {
      // The camera is named after an ABaseSceneRoot found among the parents.
      GameObject cameraObj = new GameObject("Camera - " + GetComponentInParent<ABaseSceneRoot>().name);
      Camera canvasCamera = cameraObj.AddComponent<Camera>();
      canvasCamera.orthographic = true;
      canvasCamera.cullingMask = 0 | 1 << gameObject.layer;
      // Clearing only depth keeps what cameras with a lower depth have already drawn.
      canvasCamera.clearFlags = CameraClearFlags.Depth;
      canvasCamera.transform.SetParent(transform.parent);
      canvasCamera.depth = depth;
      canvasCamera.orthographicSize = orthographicSize;
      canvasCamera.allowHDR = false;
      canvasCamera.allowMSAA = false;
      return canvasCamera;
    }
  }
}
