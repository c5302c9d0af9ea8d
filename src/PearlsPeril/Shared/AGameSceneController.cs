/*
 * Base for hidden-object scene controllers that lays scenes out with their top-left corner at the
 * world origin and y growing downward. CreateCamera frames that area and CreateCollider covers it,
 * so a pointer click that is not part of a drag is raycast through CameraForRaycasts and its hit
 * point is handed to the subclass's OnSceneTapped. SpawnItemPickupAt plays pickup effects and
 * keeps a high frame rate until their animation ends. Pause and Resume only toggle isPaused for
 * subclasses to read. The debug helpers draw LineRenderer outlines in front of the scene at z
 * -100.
 */
using PearlsPeril.GameScenes;
using UnityEngine;
using Shared.Audio;
using Alsanor.MinMVC;
using Alsanor.Coroutines;
using Alsanor.UnityFramework;
using PearlsPeril.Cursor;
using PearlsPeril.EventSystems;
using UnityEngine.EventSystems;
using System;
using Alsanor.Common;

namespace PearlsPeril.Shared
{
    public abstract class AGameSceneController : ContextBehaviour, IPointerClickHandler, IBeginDragHandler, IEndDragHandler, ICursorHandler
	{
		#region Injected properties

		[Inject, HideInInspector] public AudioController audioController;
		[Inject] public IHintsService hintsService;
        [Inject] public ISceneManager sceneManager;

        #endregion

        #region IGameSceneController Implementation

        [SerializeField]
		protected HOEffectsPrefabs effectsPrefabs;

		protected const string SFX_CHAIN_PATTERN = "ho_click_chain{0}.mp3";

		public Camera sceneCamera { get; protected set; }
		protected bool isPaused;

		protected BoxCollider2D colliderPlane;
		protected HOZoomBehaviour zoomBehaviour;

		protected string sceneId;

		/// <summary>
		/// Set between drag begin and end so the click that ends a drag is not treated as a tap.
		/// </summary>
		private bool isDragging = false;

		protected void Awake()
		{
			// Injection runs in Awake so the injected fields are set before Start or any pointer
			// callback.
			Context.Inject(this);
		}

		/// <summary>
		/// Sets up the world camera for the scene.
		/// </summary>
		/// <returns>The camera.</returns>
		public static Camera CreateCamera(float widthOfScene, float heightOfScene, int layer, string cameraName)
		{
			var camera = new GameObject(cameraName).AddComponent<Camera>();
			// Centering at (w/2, -h/2) with orthographicSize h/2 frames world y from 0 down to -h.
			// Example: a 1024×768 scene gives position (512, -384, -500) and size 384; horizontal
			// coverage follows the screen aspect.
			camera.transform.localPosition = new Vector3(widthOfScene / 2, -heightOfScene / 2, -500);
			camera.orthographic = true;
			camera.orthographicSize = heightOfScene / 2;
			// Renders only the given layer; GetCameraLayer depends on this mask having a single
			// bit.
			camera.cullingMask = 1 << layer;
			// Clears only depth, so this camera draws over whatever earlier cameras rendered.
			camera.clearFlags = CameraClearFlags.Depth;
			camera.useOcclusionCulling = false;
			camera.allowHDR = false;
			camera.allowMSAA = false;

			// The Physics2DRaycaster lets the event system send pointer events from this camera to
			// 2D colliders such as the one from CreateCollider.
			camera.gameObject.AddComponent<Physics2DRaycaster>();

			return camera;
		}

		/// <summary>
		/// Setup the collider needed to detect when someone clicks on a hidden object.
		/// </summary>
		/// <returns>The collider.</returns>
		public static BoxCollider2D CreateCollider(GameObject gameObject, float widthOfScene, float heightOfScene)
		{
			BoxCollider2D boxCollider = gameObject.AddComponent<BoxCollider2D>();
			boxCollider.size = new Vector2(widthOfScene, heightOfScene);
			// The offset is local to the GameObject, so the box spans x 0..w and y 0..-h relative
			// to it, the same area CreateCamera frames.
			boxCollider.offset = new Vector2(widthOfScene * 0.5f, heightOfScene * -0.5f);
			return boxCollider;
		}

		/// <summary>
		/// Setups the zoom if needed.
		/// </summary>
		/// <returns>The zoom.</returns>
		/// <param name="gameObject">Game object.</param>
		/// <param name="camera">Camera.</param>
		protected HOZoomBehaviour SetupZoom(GameObject gameObject, Camera camera, BoxCollider2D collider)
		{
			var zoomBehaviour = gameObject.AddComponent<HOZoomBehaviour>();
			zoomBehaviour.targetCamera = camera;
			// Zoom runs from half the starting size (2× in) up to the starting size, so the view
			// can never zoom out past the full scene.
			zoomBehaviour.orthographicSizeLimit = new Vector2((camera.orthographicSize / 2), camera.orthographicSize);
			zoomBehaviour.Setup();

			return zoomBehaviour;
		}

		/// <summary>
		/// Shows or hides the game scene.
		/// </summary>
		/// <param name="state">True to show the scene, false to hide it.</param>
		public void ShowGameScene(bool state)
		{
			gameObject.SetActive(state);
		}

		public virtual void Pause()
		{
			isPaused = true;
		}

		public virtual void Resume()
		{
			isPaused = false;
		}

		#endregion

		#region IBaseController Implementation

		public void OnBeginDrag(PointerEventData eventData)
		{
			isDragging = true;
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			isDragging = false;
		}

		public void OnPointerClick(PointerEventData pointerEventData)
		{
			// A click that closes a drag is dropped so panning never counts as a tap.
			if (isDragging)
			{
				return;
			}

			Camera cameraForRaycasts = CameraForRaycasts();
			Ray ray = cameraForRaycasts.ScreenPointToRay(new Vector3(pointerEventData.position.x, pointerEventData.position.y, 0));
			// The world point comes from the 2D collider the ray hits, so taps map onto the scene
			// only where a collider such as the full-scene box is present.
			RaycastHit2D raycastHit = Physics2D.GetRayIntersection(ray);

			Vector2 worldCoordinates = raycastHit.point;
			if (DebugScenesView.ShowHitAreas)
			{
				// Debug aid: marks the tap at z -10, in front of the scene.
				SpawnTapGizmo(new Vector3(worldCoordinates.x, worldCoordinates.y, -10));
			}
			OnSceneTapped(worldCoordinates.x, worldCoordinates.y);
		}

		public CustomCursorType GetDesiredCursor(PointerEventData eventData)
		{
			return CustomCursorType.Default;
		}

		/// <summary>
		/// Virtual so subclasses rendering through another camera can raycast with that camera
		/// instead.
		/// </summary>
		public virtual Camera CameraForRaycasts() {
			return sceneCamera;
		}

		protected int GetCameraLayer() {
			// Recovers the layer from a single-bit mask: layer 8 gives mask 256 and log2(256) = 8.
			// A mask with several bits gives a truncated log, not a layer.
			return (int)Mathf.Log(CameraForRaycasts().cullingMask, 2);
		}

		protected abstract void OnSceneTapped(float x, float y);

		public void HandleHintButtonPressed()
		{
			// Scenes without zoom have no behaviour here and skip the zoom-out.
			if (zoomBehaviour != null)
			{
				zoomBehaviour.ZoomOut();
			}
		}

		#endregion

		protected GameObject SpawnItemPickupAt(Transform transform, Sprite sprite, int layer, Action completed = null)
		{
			var fountParticles = Instantiate<GameObject>(effectsPrefabs.itemPickup);
			// Vector3.back is -z, so the pickup sprite sits two units toward the camera and draws
			// in front of its source object.
			fountParticles.transform.position = transform.position + (2f*Vector3.back);
			fountParticles.GetComponent<SpriteRenderer>().sprite = sprite;
			fountParticles.SetLayerRecursively(layer);

			var foundParticleEffect = Instantiate<GameObject>(effectsPrefabs.itemFoundParticleEffect);
			foundParticleEffect.transform.position = transform.position;
			foundParticleEffect.SetLayerRecursively(layer);

			ParticleSystemRenderer foundParticleEffectRenderer = foundParticleEffect.GetComponent<ParticleSystemRenderer>();
			// Int16.MaxValue (32767) is the highest sorting order, so the particles draw above
			// everything else in their sorting layer.
			foundParticleEffectRenderer.sortingOrder = Int16.MaxValue;


			DestroyOnAnimationEvent destroyAnimationEvent = fountParticles.GetComponent<DestroyOnAnimationEvent>();
			// The frame-rate modifier is keyed by the DestroyOnAnimationEvent instance ID, and the
			// handler below removes that same key when the event fires.
			Framerate.ActivateModifier(Framerate.Setting.High, destroyAnimationEvent.GetInstanceID());
			destroyAnimationEvent.Triggered += (() =>
				Framerate.DeactivateModifier(destroyAnimationEvent.GetInstanceID())
			);

			// Subscribed after the frame-rate handler, so completed runs on the same animation
			// event.
			if (completed != null)
				destroyAnimationEvent.Triggered += completed;

			return fountParticles;
		}

		#region Debug Helper

		protected void CreateLineRendererForBounds(Transform parent, Bounds bounds, Color color) {
			// Corners of a unit square, each cut to 0.99 for a slight bevel; the last point
			// repeats the first to close the loop.
			Vector3[] normalizedPoints = new [] {
				new Vector3(-1,  1),
				new Vector3( 0.99f,  1),
				new Vector3( 1,  0.99f),
				new Vector3( 1, -0.99f),
				new Vector3( 0.99f, -1),
				new Vector3(-0.99f, -1),
				new Vector3(-1, -0.99f),
				new Vector3(-1,  1),
			};
			Vector3 extents = bounds.extents;

			GameObject lineRenderObject = new GameObject();
			lineRenderObject.transform.SetParent(parent);
			LineRenderer lineRenderer = lineRenderObject.AddComponent<LineRenderer>();
			lineRenderer.material = effectsPrefabs.tapGizmo.GetComponent<Renderer>().sharedMaterial;
			lineRenderer.startWidth = 3;
			lineRenderer.endWidth = 3;
			lineRenderer.startColor = color;
			lineRenderer.endColor = color;
			lineRenderer.startColor = color;
			lineRenderer.positionCount = normalizedPoints.Length;
			for (int i = 0; i < normalizedPoints.Length; i++) {
				// Each point is scaled by the half-size and moved to the center, at z -100 in
				// front of the scene. Example: center (500, -300) and extents (100, 50) map (-1,
				// 1) to (400, -250, -100).
				lineRenderer.SetPosition(i, Vector3.Scale(normalizedPoints[i], extents) + bounds.center + Vector3.back*100);
			}
			lineRenderer.sortingOrder = 1000;
		}

		protected void CreateLineRendererForPoints(Transform parent, Vector2[] points, Color color) {

			GameObject lineRenderObject = new GameObject();
			lineRenderObject.transform.SetParent(parent);
			LineRenderer lineRenderer = lineRenderObject.AddComponent<LineRenderer>();
			lineRenderer.material = effectsPrefabs.tapGizmo.GetComponent<Renderer>().sharedMaterial;
			lineRenderer.startWidth = 3;
			lineRenderer.endWidth = 3;
			lineRenderer.startColor = color;
			lineRenderer.endColor = color;
			lineRenderer.startColor = color;
			// One extra position repeats the first point to close the outline, so points needs at
			// least one element or points[0] throws.
			lineRenderer.positionCount = points.Length + 1;
			for (int i = 0; i < points.Length; i++) {
				// Points are in parent-local space and are converted to world space before z is
				// set to -100.
				var clippingPlanePos = parent.TransformPoint(points[i]);
				lineRenderer.SetPosition(i, new Vector3(clippingPlanePos.x, clippingPlanePos.y, -100));
			}
			var closingPoint = parent.TransformPoint(points[0]);
			lineRenderer.SetPosition(points.Length, new Vector3(closingPoint.x, closingPoint.y, -100));
			lineRenderer.sortingOrder = 500;
		}
		void SpawnTapGizmo(Vector3 position)
		{
			var size = DebugScenesView.HitRadius;
			var gizmo = Instantiate<GameObject>(effectsPrefabs.tapGizmo);
			gizmo.transform.position = position;
			// Scaled to twice the debug hit radius, the diameter of the hit circle.
			gizmo.transform.localScale = Vector3.one * size * 2;
		}
		protected void CreateActiveAreaOutline(Transform parent) {
			var screenSize = new Vector2(1026, 577.5f);
			// Center x = 170 + 513 = 683 and y = -577.5 - 57.5 + 288.75 = -346.25, so the outline
			// spans x 170..1196 and y -57.5..-635 in scene space.
			var screenPos = new Vector2(170 + screenSize.x / 2, -screenSize.y - 57.5f + screenSize.y / 2);
			var groundAreaBounds = new Bounds(screenPos, screenSize);

			GameObject lineRenderObject = new GameObject();
			lineRenderObject.name = "SCENE_ACTIVE_AREA";
			lineRenderObject.transform.SetParent(parent);
			LineRenderer lineRenderer = lineRenderObject.AddComponent<LineRenderer>();
			lineRenderer.material = effectsPrefabs.tapGizmo.GetComponent<Renderer>().sharedMaterial;
			lineRenderer.sortingOrder = 1000;

			Vector3[] normalizedPoints = new [] {
				new Vector3(-1,  1),
				new Vector3( 0.99f,  1),
				new Vector3( 1,  0.99f),
				new Vector3( 1, -0.99f),
				new Vector3( 0.99f, -1),
				new Vector3(-0.99f, -1),
				new Vector3(-1, -0.99f),
				new Vector3(-1,  1),
			};
			lineRenderer.startWidth = 2;
			// Line width tapers from 2 to 1 along the outline.
			lineRenderer.endWidth = 1;
			lineRenderer.startColor = Color.white;
			lineRenderer.endColor = Color.white;
			lineRenderer.positionCount = normalizedPoints.Length;
			Vector3 extents = groundAreaBounds.extents;
			for (int i = 0; i < normalizedPoints.Length; i++) {
				lineRenderer.SetPosition(i, Vector3.Scale(normalizedPoints[i], extents) + groundAreaBounds.center + Vector3.back*100);
			}
		}
		#endregion
	}
}
