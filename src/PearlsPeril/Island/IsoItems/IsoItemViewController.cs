/*
 * Controls how a placed iso item is shown: world position from grid coordinates, sort order and
 * depth, the selection lift, outlines and translucency while placing. Init must run first. It
 * stores the item and view, positions the view, calls the subclass hook InitializeView, builds the
 * main outline renderer and defers sort-order setup until the view dispatches OnViewInitialized.
 * Select and Deselect switch the sorting layer, outline and lift, and drive the shared selection
 * marker. Animation and construction overlays are created on demand as child objects, each with an
 * outline renderer that ResetOutline keeps in line with HasOutline. Subclasses turn features off
 * through the virtual flags.
 */
using System;
using DG.Tweening;
using PearlsPeril.Shared;
using UnityEngine;
using UnityEngine.Rendering;
using Alsanor.Core.Utilities;
using Alsanor.MinMVC;

namespace PearlsPeril.Island.IsoItems
{
	public class IsoItemViewController
	{
		/// <summary>
		/// Added to a selected view's z so it sits well in front of unselected items, whose z is
		/// the negative sort order.
		/// </summary>
		public const float SELECTED_OFFSET = -2000;

		const string SELECTED_SORTING_LAYER_NAME = "SelectedObject";
		const string DESELECTED_SORTING_LAYER_NAME = "Default";

		const float TRANSLUCENT_ALPHA = 0.4f;
		const float LIFT_OFFSET = 12;
		const float LIFT_UP_DURATION = 0.4f;
		const float SET_DOWN_DURATION = 0.175f;
		const int TOOLTIP_Y_OFFSET = 18;

		#region Injected services

		[Inject]
		public IGridService gridService;

		[Inject]
		public ISelectionMarkerViewController selectionMarkerViewController;

		[Inject]
		public ISortingLayerService sortingLayerService;
		#endregion

		protected SortingGroup SortingGroup { get; private set; }

		protected IsoItemView IsoItemView { get; private set; }

		protected IsoItem IsoItem { get; private set; }

		SpriteOutlineRenderer animationViewOutline;
		SpriteOutlineRenderer constructionViewOutline;
		SpriteOutlineRenderer isoViewOutline;
		Tweener liftAnimation;
		bool selected;
		public bool HasOutline { get; private set; }
		MaterialPropertyBlock shaderCutoffMaterialPropertyBlock;
		/// <summary>
		/// The sprite offset from SetSpriteOffset with y negated; lift tweens move relative to its
		/// y.
		/// </summary>
		Vector3 spriteLocalPositionOffset;

		protected virtual bool CanRunLiftAnimation { get { return true; } }

		protected virtual bool ShouldDisplayOutline { get { return true; } }

		protected virtual bool ShouldSortToFront { get { return true; } }

		protected virtual bool ShouldHaveCutoffEnabled { get { return true; } }

		public void Dispose()
		{
			// Deactivated before Destroy because Destroy only takes effect at the end of the
			// frame, so the view disappears at once.
			IsoItemView.gameObject.SetActive(false);
			UnityEngine.Object.Destroy(IsoItemView.gameObject);

			IsoItem = null;
			IsoItemView = null;
		}

		public virtual void Init(IsoItem isoItem, IsoItemView isoItemView)
		{
			IsoItem = isoItem;
			IsoItemView = isoItemView;

			SortingGroup = IsoItemView.GetComponent<SortingGroup>();

			UpdateGameObjectForDebugging();

			// Positioned from the displayed grid position, not the logical one.
			var itemWorldPosition = gridService.GridToWorldPosition(IsoItem.DisplayedGridPosition.x, IsoItem.DisplayedGridPosition.y);

			IsoItemView.transform.position = itemWorldPosition;
			
			InitializeView();
			InitSpriteOutlineRenderer();

			// Runs once, when the view's Start fires, using the grid service's sort order for the
			// item.
			isoItemView.OnViewInitialized.AddListenerOnce(SetRendererSortOrder);
		}

		protected virtual void InitializeView() { }

		protected virtual void UpdateGameObjectForDebugging(bool updateLayers = true) { }

		protected void InitSpriteOutlineRenderer()
		{
			isoViewOutline = new SpriteOutlineRenderer(IsoItemView.spriteRenderer, disableLayerSwitching: true, enableCutoff: ShouldHaveCutoffEnabled);
		}

		public void Select()
		{
			selected = true;
			SetViewSortingLayerName(SELECTED_SORTING_LAYER_NAME);
			UpdateGameObjectForDebugging();
			DrawOutline();
			ItemLiftUp();
			selectionMarkerViewController.Select(IsoItem);
		}

		public void Deselect()
		{
			selected = false;
			SetViewSortingLayerName(DESELECTED_SORTING_LAYER_NAME);
			UpdateGameObjectForDebugging();
			// Snaps the view back to the logical grid position, dropping any displayed move made
			// while selected.
			SetPosition(IsoItem.GridPosition);
			ItemSetDown();
			ClearOutline();
			selectionMarkerViewController.Deselect();
			OnDeselected();
		}

		protected virtual void OnDeselected()
		{
			SetMainSpriteRendererAlpha(1);
			SetAnimationAlpha(1);
		}

		void SetViewSortingLayerName(string sortingLayerName)
		{
			// Items that opt out of front sorting keep their current layer.
			if (ShouldSortToFront)
			{
				SortingGroup.sortingLayerName = sortingLayerName;
				SortingGroup.sortingOrder = SortingGroup.sortingOrder;
			}
		}

		void ItemLiftUp()
		{
			if (CanRunLiftAnimation)
			{
				// A running tween is completed first, so the new one starts from its end point;
				// the lift target is the offset y plus 12.
				CompletePlayingLiftAnimation();
				liftAnimation = IsoItemView.spriteRenderer.transform.DOLocalMoveY(spriteLocalPositionOffset.y + LIFT_OFFSET, LIFT_UP_DURATION);
			}
		}

		void ItemSetDown()
		{
			if (CanRunLiftAnimation)
			{
				CompletePlayingLiftAnimation();
				liftAnimation = IsoItemView.spriteRenderer.transform.DOLocalMoveY(spriteLocalPositionOffset.y, SET_DOWN_DURATION);
			}
		}

		void CompletePlayingLiftAnimation()
		{
			if (liftAnimation != null && liftAnimation.IsPlaying())
			{
				liftAnimation.Complete();
			}
		}

		public virtual Vector2 GetToolTipPosition()
		{
			var mainSpriteRenderer = IsoItemView.spriteRenderer;

			var position = gridService.GridToWorldPosition(IsoItem.DisplayedGridPosition.x, IsoItem.DisplayedGridPosition.y);
			// Example: with offset y -10 and sprite bounds max y 50, the tooltip is 58 above the
			// grid point (-10 + 50 + 18).
			position.y += spriteLocalPositionOffset.y + mainSpriteRenderer.sprite.bounds.max.y + TOOLTIP_Y_OFFSET;

			return position;
		}

		public void SetSortingOrder(int sortingOrder)
		{
			if (ShouldSortToFront)
			{
				SetRendererSortOrder(sortingOrder);
				// The selection marker is sorted one step below the item.
				selectionMarkerViewController.SetSortingOrder(sortingOrder - 1);
			}
		}

		void SetRendererSortOrder()
		{
			int sortingOrder = gridService.GetSortingOrderForIsoItem(IsoItem);
			SetRendererSortOrder(sortingOrder);
		}

		/// <summary>
		/// Fixed orders inside the group: main sprite 1, animation 2, construction overlay 3. Depth
		/// z is the negative sort order, so order 40 gives z -40, or -2040 while selected.
		/// </summary>
		void SetRendererSortOrder(int sortingOrder)
		{
			SortingGroup.sortingOrder = sortingOrder;

			IsoItemView.spriteRenderer.sortingOrder = 1;

			if (IsoItemView.spriteAnimator != null)
			{
				IsoItemView.spriteAnimator.SpriteRenderer.sortingOrder = 2;
			}

			if (IsoItemView.constructionOverlay != null)
			{
				IsoItemView.constructionOverlay.SpriteRenderer.sortingOrder = 3;
			}

			var isoViewPosition = IsoItemView.transform.position;
			isoViewPosition.z = -sortingOrder;

			if (selected)
			{
				isoViewPosition.z += SELECTED_OFFSET;
			}

			IsoItemView.transform.position = isoViewPosition;
		}

		public Vector3 GetViewPosition()
		{
			return IsoItemView.transform.position;
		}

		public void SetPosition(IntVector2 displayedGridPosition)
		{
			var toPosition = gridService.GridToWorldPosition(displayedGridPosition.x, displayedGridPosition.y);
			selectionMarkerViewController.SetPosition(toPosition);
			// Keeps the current z so the depth set from the sort order survives the move; the
			// marker gets the world position before z is replaced.
			toPosition.z = IsoItemView.transform.position.z;
			IsoItemView.transform.position = toPosition;
		}

		public void OnHoveringEnter()
		{
			// While selected the outline stays on, so hovering leaves it alone.
			if (!selected && ShouldDisplayOutline)
			{
				DrawOutline();
			}
		}

		public void OnHoveringExit()
		{
			if (!selected && ShouldDisplayOutline)
			{
				ClearOutline();
			}
		}

		#region Sprite Outline
		protected void ResetSpriteOutlineRenderers()
		{
			if (isoViewOutline != null)
			{
				ResetOutline(isoViewOutline);
			}

			if (animationViewOutline != null)
			{
				ResetOutline(animationViewOutline);
			}

			if (constructionViewOutline != null)
			{
				ResetOutline(constructionViewOutline);
			}
		}

		void DrawOutline()
		{
			if (ShouldDisplayOutline)
			{
				// HasOutline records the state so outline renderers that are created or reset
				// later draw or clear to match it.
				HasOutline = true;

				DrawOutline(animationViewOutline, true);
				DrawOutline(isoViewOutline, true);
				DrawOutline(constructionViewOutline, true);
			}
		}

		void ClearOutline()
		{
			if (ShouldDisplayOutline)
			{
				HasOutline = false;

				DrawOutline(animationViewOutline, false);
				DrawOutline(isoViewOutline, false);
				DrawOutline(constructionViewOutline, false);
			}
		}

		static void DrawOutline(SpriteOutlineRenderer outlineRenderer, bool shouldDrawOutline)
		{
			if (outlineRenderer != null)
			{
				if (shouldDrawOutline)
				{
					outlineRenderer.DrawOutline();
				}
				else
				{
					outlineRenderer.ClearOutline();
				}
			}
		}

		/// <summary>
		/// Null data leaves the sprite unchanged. Non-null data replaces the SortingGroup order
		/// with the atlas-based value until another sort call sets it again.
		/// </summary>
		public virtual void SetSprite(IsoItemSpriteData spriteData)
		{
			if (spriteData != null)
			{
				IsoItemView.Sprite = spriteData.sprite;

				SetSpriteOffset(spriteData.offset);

				ResetOutline(isoViewOutline);
				if (IsoItemView.Sprite != null)
				{
					SortingGroup.sortingOrder = sortingLayerService.GetSortingLayerForAtlas(IsoItemView.Sprite.texture);
				}
			}
		}

		void SetSpriteOffset(Vector3 offset)
		{
			CompletePlayingLiftAnimation();
			spriteLocalPositionOffset = offset;
			// Y is negated before use as the local position, so an offset of (4, 10) becomes a
			// local position of (4, -10).
			spriteLocalPositionOffset.y *= -1;
			IsoItemView.spriteRenderer.transform.localPosition = spriteLocalPositionOffset;
		}

		public virtual void SetConstructionSprite(IsoItemSpriteData constructionData)
		{
			// The overlay is created on the first non-null data only; later null data hides it
			// through ConstructionOverlay.SetSprite.
			if (constructionData != null && IsoItemView.constructionOverlay == null)
			{
				IsoItemView.constructionOverlay = CreateSpriteOverlay<ConstructionOverlay>(
					"ConstructionOverlay",
					3,
					IsoItemView.transform,
					IsoItemView.spriteRenderer.sharedMaterial
				);
				constructionViewOutline = new SpriteOutlineRenderer(IsoItemView.constructionOverlay.SpriteRenderer);
			}

			if (IsoItemView.constructionOverlay != null)
			{
				IsoItemView.constructionOverlay.SetSprite(constructionData);
			}

			// ResetOutline ignores a null renderer, so this is harmless before any overlay exists.
			ResetOutline(constructionViewOutline);
		}

		public virtual void SetAnimationFrames(Sprite[] animationSprites)
		{
			var haveAnimation = !animationSprites.IsNullOrEmptyCollection();
			if (haveAnimation)
			{
				if (IsoItemView.spriteAnimator == null)
				{
					IsoItemView.spriteAnimator = CreateSpriteOverlay<SpriteAnimator>(
						"Animation Sprite", 
						2, 
						IsoItemView.spriteRenderer.transform,
						IsoItemView.spriteRenderer.sharedMaterial
					);
				}

				IsoItemView.spriteAnimator.gameObject.SetActive(true);
				// Old listeners are removed first so repeated calls do not stack frame handlers.
				IsoItemView.spriteAnimator.FrameUpdated.RemoveAllListeners();
				IsoItemView.spriteAnimator.FrameUpdated.AddListener(OnAnimatorFrameUpdated);

				// A new outline renderer is built on every call with frames.
				animationViewOutline = new SpriteOutlineRenderer(IsoItemView.spriteAnimator.SpriteRenderer);

				IsoItemView.spriteAnimator.Play(animationSprites, 12);

				ResetOutline(animationViewOutline);
			}
			else if(IsoItemView.spriteAnimator)
			{
				IsoItemView.spriteAnimator.gameObject.SetActive(false);
			}
		}

		/// <summary>
		/// Creates a child object with component T and relies on that object having a
		/// SpriteRenderer, as ConstructionOverlay's RequireComponent provides.
		/// </summary>
		static T CreateSpriteOverlay<T>(string name, int sortOrder, Transform parent, Material material)
		{
			var f_overlay = new GameObject(name, typeof (T));
			f_overlay.transform.SetParent(parent, false);
			f_overlay.transform.localPosition = Vector3.zero;
			f_overlay.layer = parent.gameObject.layer;

			var f_srend = f_overlay.GetComponent<SpriteRenderer>();
			f_srend.sharedMaterial = material;
			f_srend.sortingOrder = sortOrder;

			return f_overlay.GetComponent<T>();
		}

		void ResetOutline(SpriteOutlineRenderer outlineRenderer)
		{
			if (outlineRenderer != null)
			{
				// Reset, then redraw or clear to match the current HasOutline state.
				outlineRenderer.Reset();
				if (HasOutline)
				{
					outlineRenderer.DrawOutline();
				}
				else
				{
					outlineRenderer.ClearOutline();
				}
			}
		}
		#endregion

		#region Activity indication
		public void SetPlaceableIndication(bool isPlaceable)
		{
			SelectionMarkerView.PlaceableState state = isPlaceable ? SelectionMarkerView.PlaceableState.Placeable : SelectionMarkerView.PlaceableState.NotPlaceable;
			selectionMarkerViewController.SetPlaceable(state);

			// A spot that is not placeable shows both the main and the animation renderers at
			// alpha 0.4, with matching outline cutoff.
			var alpha = isPlaceable ? 1 : TRANSLUCENT_ALPHA;

			SetMainSpriteRendererAlpha(alpha);
			SetAnimationAlpha(alpha);
		}

		void SetMainSpriteRendererAlpha(float alpha)
		{
			// Unity's null checks keep these alpha calls harmless after Dispose has destroyed the
			// view.
			if (!IsoItemView) return;
			if (!IsoItemView.spriteRenderer) return;

			isoViewOutline.SetCutoff(alpha);
			IsoItemView.spriteRenderer.SetAlpha(alpha);
		}

		void SetAnimationAlpha(float alpha)
		{
			if (!IsoItemView) return;
			if (!IsoItemView.spriteAnimator) return;

			var animationRenderer = IsoItemView.spriteAnimator.SpriteRenderer;

			if (animationRenderer)
			{
				if (animationViewOutline != null)
				{
					animationViewOutline.SetCutoff(alpha);
				}
				animationRenderer.SetAlpha(alpha);
			}
		}
		#endregion

		void OnAnimatorFrameUpdated()
		{
			// Each new frame resets the animation outline so it follows the current sprite.
			ResetOutline(animationViewOutline);
		}
	}
}
