/*
 * Glides the camera toward the world position of a grid cell at a constant speed and returns the
 * coroutine so callers can wait for it. Every Execute overload leads to the (x, y) version. That
 * version stops any running glide, converts the cell to world space at the camera's current depth,
 * lets the resolver clamp the result, and starts MoveCameraRoutine on the injected runner.
 */
using UnityEngine;
using Alsanor.Coroutines;
using Alsanor.MinMVC;
using PearlsPeril.Island.IsoItems;
namespace PearlsPeril.Island
{
  public class CenterCamera
  {

    [Inject]
    public ICameraResolver cameraResolver;
    [Inject]
    public IGridService gridService;
    [Inject]
    public IWooroutineRunner wooroutineRunner;

    /// <summary>
    /// Static, so a call to Execute on any instance stops the glide started by any other before it
    /// starts its own.
    /// </summary>
    static Coroutine centerCameraCoroutine;

    /// <summary>
    /// Default speed in world units per second, because each frame's step is scaled by
    /// Time.deltaTime.
    /// </summary>
    const float CENTER_SELECTION_SPEED = 800;

    public Coroutine Execute (int x, int y, float speed = CENTER_SELECTION_SPEED)
    {
      CancelCoroutine();

      var camera = cameraResolver.Camera;
      var boardPosition = gridService.GridToWorldPosition(x, y);
      boardPosition.z = camera.transform.position.z;
      boardPosition = cameraResolver.ClampPosition(boardPosition);

      centerCameraCoroutine = wooroutineRunner.StartCoroutine(MoveCameraRoutine(boardPosition, speed, camera));

      return centerCameraCoroutine;
    }

    public Coroutine Execute (IntVector2 targetPosition, float speed = CENTER_SELECTION_SPEED)
    {
      return Execute(targetPosition.x, targetPosition.y, speed);
    }

    public Coroutine Execute (IsoItem target, float speed = CENTER_SELECTION_SPEED)
    {
      return Execute(target.DisplayedGridPosition.x, target.DisplayedGridPosition.y, speed);
    }

    void CancelCoroutine ()
    {
      if (centerCameraCoroutine != null)
      {
        wooroutineRunner.StopCoroutine(centerCameraCoroutine);
        centerCameraCoroutine = null;
      }
    }

    System.Collections.IEnumerator MoveCameraRoutine (Vector3 targetPosition, float speed, Camera camera)
    {
      while (camera && camera.transform.position != targetPosition)
      {
        var toTarget = targetPosition - camera.transform.position;
        var toMove = toTarget.normalized * speed * Time.deltaTime;
        // Snap to the target when this frame's step would reach or pass it: at 800 units/s and
        // 0.02 s a step is 16 units, so 10 remaining units snap straight to the target.
        if (toMove.magnitude >= toTarget.magnitude)
        {
          camera.transform.position = targetPosition;
        }
        else
        {
          camera.transform.Translate(toMove);
        }
        yield return null;
      }
    }
  }
}
