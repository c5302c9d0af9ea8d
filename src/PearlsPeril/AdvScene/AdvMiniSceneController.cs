/*
 * Shows mini scenes, which are sub-scenes of the adventure scene, through a separate camera fitted
 * into an on-screen frame. Init measures each mini scene's local bounds, puts it on layer 8, and
 * creates the mini-scene camera for that layer, drawn above the main camera. It then hides every
 * mini scene. ShowMiniScene activates one and enables the camera, and
 * HandleMiniSceneFrameRectChanged fits that camera's viewport and zoom to the frame. Init must run
 * first, because miniSceneCamera is created inside CalculateBounds.
 */
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Core.Utilities;
using System.Collections.Generic;
using System.Linq;
using Alsanor.Signals;

namespace PearlsPeril.AdvScene
{
	public class AdvMiniSceneController : MonoBehaviour
	{
		private AdvSceneHelper model;
		private Camera sceneCamera;


		public bool HasActiveMiniScene {
			get {
				return activeMiniScene != null;
			}
		}

		public AssetBundleAdvObject activeMiniScene {  get; private set;}
		public Camera miniSceneCamera {  get; private set; }

		public readonly PPSignal miniSceneShownSignal = new PPSignal();
		public readonly PPSignal miniSceneHiddenSignal = new PPSignal();

		const float BORDER_THICKNESS = 3;

		private Dictionary<AssetBundleAdvObject, Bounds> miniSceneBounds = new Dictionary<AssetBundleAdvObject, Bounds> ();

		/// <summary>
		/// CalculateBounds must precede HideMiniScenes, which disables miniSceneCamera and needs it
		/// to exist.
		/// </summary>
		public void Init(AdvSceneHelper model, Camera sceneCamera)
		{
			this.model = model;
			this.sceneCamera = sceneCamera;
			CalculateBounds(model.miniScenes);
			HideMiniScenes();
		}

		public void ShowMiniScene(AssetBundleAdvObject miniScene)
		{
			activeMiniScene = miniScene;
			miniScene.gameObject.SetActive(true);
			miniSceneShownSignal.Dispatch();
			miniSceneCamera.enabled = true;
		}

		public void HideMiniScenes()
		{
			foreach (var miniScene in model.miniScenes) {
				miniScene.gameObject.SetActive(false);
			}
			activeMiniScene = null;
			miniSceneCamera.enabled = false;
			miniSceneHiddenSignal.Dispatch ();
		}

		/// <summary>
		/// origin is treated as the frame centre and corner minus origin as its half size; the
		/// viewport is inset by BORDER_THICKNESS pixels per side. For example, origin (500,400) and
		/// corner (600,450) give a screen rect from (403,353) to (597,447) before conversion to
		/// viewport units.
		/// </summary>
		public void HandleMiniSceneFrameRectChanged(Vector2 origin, Vector2 corner)
		{
			if(activeMiniScene == null)
			{
				return;
			}

			Vector3 mainSceneWorldPos = sceneCamera.ScreenToWorldPoint(new Vector3(origin.x, origin.y));
			mainSceneWorldPos.x -= miniSceneBounds[activeMiniScene].extents.x;
			mainSceneWorldPos.y -= miniSceneBounds[activeMiniScene].extents.y;
			mainSceneWorldPos.z = 0;
			Vector2 halfRectSize = corner - origin;
			Vector3 miniSceneScreenPos = sceneCamera.ScreenToViewportPoint(new Vector3(origin.x - halfRectSize.x + BORDER_THICKNESS, origin.y - halfRectSize.y + BORDER_THICKNESS));
			Vector3 miniSceneEnd = sceneCamera.ScreenToViewportPoint (new Vector3 (origin.x + halfRectSize.x - BORDER_THICKNESS, origin.y + halfRectSize.y - BORDER_THICKNESS));
			miniSceneCamera.rect = new Rect (miniSceneScreenPos, miniSceneEnd - miniSceneScreenPos);
			// Zoom is set to the bounds' half height, and the camera is placed at (size times
			// aspect, minus size), so its view spans from x 0 to the right and from y 0 downward;
			// the mini scene is reset to local zero to line up with it.
			miniSceneCamera.orthographicSize = miniSceneBounds [activeMiniScene].extents.y;
			miniSceneCamera.transform.position = new Vector3 (
				miniSceneCamera.orthographicSize * miniSceneCamera.aspect,
				miniSceneCamera.orthographicSize * -1, 
				miniSceneCamera.transform.position.z);
			activeMiniScene.transform.localPosition = Vector3.zero;
		}

		private bool IsObjectInCurrentActiveMiniScene(AssetBundleAdvObject advObject)
		{
			return activeMiniScene == model.MiniSceneForObject (advObject);
		}

		/// <summary>
		/// True while any active draggable, blocker or final object still maps to this mini scene.
		/// </summary>
		public bool IsMiniSceneStillNeeded(AssetBundleAdvObject miniScene)
		{
			var stillNeeded = from AssetBundleAdvObject o in model.scene.objects
			                  where
								model.MiniSceneForObject(o) == miniScene
								&& (o.type == AdvObjectType.draggable || 
									o.type == AdvObjectType.blocker ||
									o.type == AdvObjectType.final)
			                  && o.gameObject.activeSelf
				select
					o;
			return !stillNeeded.IsNullOrEmptyEnumerable ();
		}

		public void CalculateBounds(List<AssetBundleAdvObject> miniScenes)
		{
			foreach (AssetBundleAdvObject mini in miniScenes) {
				// A default Bounds sits at the origin with zero size, so the origin is always
				// inside the result.
				Bounds bounds = new Bounds ();
				SpriteRenderer[] renderers = mini.gameObject.GetComponentsInChildren<SpriteRenderer> ();
				foreach (var renderer in renderers) {
					Bounds spriteBounds = renderer.sprite.bounds;
					// Each sprite's bounds are shifted by its renderer's position in the mini
					// scene's local space before being merged.
					spriteBounds.center += mini.transform.InverseTransformPoint (renderer.transform.position);
					bounds.Encapsulate (spriteBounds);
				}
				miniSceneBounds [mini] = bounds;
				mini.gameObject.SetLayerRecursively (8);
			}
			// The camera renders layer 8, the same layer the mini scenes were moved to above, and
			// is drawn one depth step over the main camera.
			miniSceneCamera = AGameSceneController.CreateCamera (model.scene.width, model.scene.height, 8, "MINI_SCENE_CAMERA");
			miniSceneCamera.depth = sceneCamera.depth + 1;
		}
	}
}
