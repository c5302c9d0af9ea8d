using System;
using System.Collections.Generic;
using System.Linq;
using PearlsPeril.GameScenes;
using PearlsPeril.Shared;
using UnityEngine;
using Alsanor.Signals;

namespace PearlsPeril.HOScene
{
	/// <summary>
	/// Common part of the hidden-object controllers: sets the scene up with its camera, collider and
	/// zoom, hit-tests taps against items, counts misses and reports which items are findable and
	/// which of them are in view.
	/// </summary>
	public abstract class BaseHOSceneController : AGameSceneController
	{
		public readonly PPSignal<AssetBundleHOItem> foundItemSignal = new PPSignal<AssetBundleHOItem>();

		public event Action<List<AssetBundleHOItem>, List<AssetBundleHOItem>> OnFindableItemsChanged = (a, b) => { };

		protected bool isRunning;
		protected AssetBundleHOScene scene;

		private AGameSceneHintController hintController;
		private PenaltyScreenController penaltyController;

		protected AGameSceneHintController HintController
		{
			get { return hintController ? hintController : hintController = GetComponent<AGameSceneHintController>(); }
		}

		protected PenaltyScreenController PenaltyController
		{
			get { return penaltyController ? penaltyController : penaltyController = GetComponent<PenaltyScreenController>(); }
		}

		protected abstract HOSceneModel GetSceneModel();

		protected abstract IHOSceneUIRoot GetSceneUIRoot();

		protected abstract void HandleItemFound(AssetBundleHOItem item);

		public void SetupWithAssetBundleHOScene(AssetBundleHOScene scene, string sceneId)
		{
			this.scene = scene;
			this.sceneId = sceneId;

			sceneCamera = CreateCamera(scene.width, scene.height, gameObject.layer, "HO_SCENE_CAMERA");
			colliderPlane = CreateCollider(gameObject, scene.width, scene.height);

			// Large devices show the whole scene, so only the others zoom and pan.
			if (!PPAdapters.Device.IsLargeDevice())
			{
				zoomBehaviour = SetupZoom(gameObject, sceneCamera, colliderPlane);
				zoomBehaviour.OnZoomChanged += UpdateFindableItems;
			}

			foundItemSignal.AddListener(item => HintController.OnItemFound(item));

			if (DebugScenesView.ShowActiveArea)
			{
				CreateActiveAreaOutline(gameObject.transform);
			}

			ResetHiddenObjects();
		}

		/// <summary>
		/// Shows every item the round uses, found ones included, and hides the unused ones.
		/// </summary>
		public virtual void ResetHiddenObjects()
		{
			HOSceneModel model = GetSceneModel();
			foreach (AssetBundleHOItem item in scene.items)
			{
				item.gameObject.SetActive(!model.unusedItems.Contains(item));
				if (DebugScenesView.ShowHitAreas && item.gameObject.activeSelf)
				{
					CreateLineRendererForBounds(item.transform, item.itemSprite.bounds, Color.white);
				}
			}
			UpdateFindableItems();
		}

		public void PlayScene()
		{
			isRunning = true;
			HintController.OnGameStart(HintController.GameType, GetSceneModel());
			UpdateFindableItems();
		}

		public void ResetZoom()
		{
			if (zoomBehaviour != null)
			{
				zoomBehaviour.ZoomOut();
			}
		}

		/// <summary>
		/// Finds the first currently findable item as if it was tapped.
		/// </summary>
		public void FindItem()
		{
			List<AssetBundleHOItem> items = GetSceneModel().GetCurrentlyFindableItems();
			if (isRunning && items.Count > 0)
			{
				HandleItemFound(items[0]);
			}
		}

		protected virtual void UpdateFindableItems()
		{
			List<AssetBundleHOItem> items = GetSceneModel().GetCurrentlyFindableItems();
			OnFindableItemsChanged(items, items.Where(IsItemInViewport).ToList());
		}

		protected bool IsItemInViewport(AssetBundleHOItem item)
		{
			Vector3 viewportPoint = sceneCamera.WorldToViewportPoint(item.itemSprite.bounds.center);
			return viewportPoint.x >= 0 && viewportPoint.x <= 1 && viewportPoint.y >= 0 && viewportPoint.y <= 1;
		}

		/// <summary>
		/// The item whose sprite, widened by the hit radius, holds the tap; of several, the one
		/// whose centre is nearest.
		/// </summary>
		protected AssetBundleHOItem HOItemFromCollectionAt(IEnumerable<AssetBundleHOItem> items, float x, float y)
		{
			Vector3 tap = new Vector3(x, y, 0);
			float hitRadius = DebugScenesView.HitRadius;

			return items
				.Where(item => {
					Bounds bounds = item.itemSprite.bounds;
					bounds.center = new Vector3(bounds.center.x, bounds.center.y, 0);
					bounds.Expand(new Vector3(2 * hitRadius, 2 * hitRadius, 0));
					return bounds.Contains(tap);
				})
				.OrderBy(item => Vector2.Distance(item.itemSprite.bounds.center, tap))
				.FirstOrDefault();
		}

		protected void HandleMissedTap(Vector3 position)
		{
			if (!isRunning && !GetSceneModel().hasToFindClue)
			{
				return;
			}

			GameObject missedTap = Instantiate(effectsPrefabs.missedTapPrefab);
			missedTap.transform.position = position;
			missedTap.SetLayerRecursively(GetCameraLayer());

			PenaltyController.RegisterMissedTap(GetSceneModel());
		}

		/// <summary>
		/// The points gained float up from the item, drawn on the pickup effect's sorting layer.
		/// </summary>
		protected void SpawnFloatingScoreAt(SpriteRenderer itemSprite, int layer, int sortingLayerId, int oldScore, int newScore)
		{
			GameObject points = Instantiate(effectsPrefabs.scoreParticles);
			points.transform.position = itemSprite.transform.position + 3f * Vector3.back;
			points.SetLayerRecursively(layer);
			points.GetComponent<Renderer>().sortingLayerID = sortingLayerId;
			points.GetComponent<FloatingPoints>().Setup(oldScore, newScore, itemSprite.bounds);
		}
	}
}
