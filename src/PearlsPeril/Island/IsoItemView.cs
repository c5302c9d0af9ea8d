/*
 * Renders one IsoItem as a sprite with an optional frame animation and construction overlay,
 * driven by item events that IsoItemViewFactory subscribes. State changes, upgrades and neighbour
 * updates all go through SetSprite, which picks the sprite, the offset, the animation and the
 * sorting layer. Selecting lifts the sprite with a tween, turns on the outline, pushes the object
 * forward in z and, for connectable items, shows the unconnected sprite. Three
 * MaterialPropertyBlocks for the default, outline and cutoff-disabled looks are copied from the
 * renderer whenever the sprite changes.
 */
namespace PearlsPeril.Island
{
	using System.Collections.Generic;
	using DG.Tweening;
	using MinMVC;
	using PearlsPeril.Shared;
	using UnityEngine;
	using UnityEngine.Assertions;
	using Alsanor.Common;
	using System.Linq;

	public class IsoItemView : ContextBehaviour
	{
		/// <summary>
		/// Added to z on selection so the item sorts in front of the others, whose z is their
		/// negated sorting order; deselecting adds 2000 back.
		/// </summary>
		private const float SELECTED_OFFSET = -2000;
		/// <summary>
		/// Lift height in the loader's offset convention, where SetSpriteOffset negates y; LiftUp
		/// therefore adds its absolute value to spriteOffset, while SetDown adds it as is.
		/// </summary>
		private const float LIFT_OFFSET = -12;
		private const float TRANSLUCENT_ALPHA = 0.4f;
		private const float LIFT_UP_DURATION = 0.4f;
		private const float SET_DOWN_DURATION = 0.175f;

		public const string OUTLINE_LAYER_NAME = "outline";

		[SerializeField]
		protected SpriteRenderer spriteRenderer;

		[SerializeField]
		protected SpriteAnimator spriteAnimator;

		[SerializeField]
		protected Sprite[] constructionSprites;

		[SerializeField]
		protected ConstructionOverlay constructionOverlay;

		[Inject]
		public GridService grid;

		[Inject]
		public GridMapService gridMap;

		[Inject]
		public IsoLoaderService isoLoader;

		[Inject]
		public IsoFactoryService isoFactory;

		[Inject]
		public SortingLayerService sortingLayer;

		private Vector3 spriteOffset;
		private bool isLifted;
		private Tweener liftAnimation;
		private int connectionValue;
		private string defaultSortingLayerName;
		private string sortingLayerName;

		private int isoItemLayer;
		private int outlineLayer;

		protected MaterialPropertyBlock mpbDefault;
		protected MaterialPropertyBlock mpbOutlineEnabled;
		protected MaterialPropertyBlock mpbCutoffDisabled;

		protected void Awake()
		{
			// Injection happens in Awake because the factory calls SetDisplayedPosition, which
			// needs the grid service, right after Instantiate and before Start runs.
			Context.Inject(this);
			spriteRenderer.sharedMaterial.SetEtc1Keyword();
		}

		protected virtual void Start()
		{
			outlineLayer = LayerMask.NameToLayer(OUTLINE_LAYER_NAME);
			isoItemLayer = gameObject.layer;
		}

		/// <summary>
		/// All three blocks start as copies of the renderer's current properties; then the outline
		/// block sets _EnableOutline to 1 and the cutoff block sets _UseCutoff to 0.
		/// </summary>
		private void InitMaterialPropertyBlocks()
		{
			mpbDefault = new MaterialPropertyBlock();
            mpbOutlineEnabled = new MaterialPropertyBlock();
			mpbCutoffDisabled = new MaterialPropertyBlock();
            spriteRenderer.GetPropertyBlock(mpbDefault);
            spriteRenderer.GetPropertyBlock(mpbOutlineEnabled);
			spriteRenderer.GetPropertyBlock(mpbCutoffDisabled);
            mpbOutlineEnabled.SetFloat("_EnableOutline", 1.0f);
			mpbCutoffDisabled.SetFloat("_UseCutoff", 0.0f);
		}

		/// <summary>
		/// Depends on the name format from GetName; if no object has that name, GameObject.Find
		/// returns null and the GetComponent call throws.
		/// </summary>
		public static IsoItemView Find(IsoItem item)
		{
			return GameObject.Find(GetName(item)).GetComponent<IsoItemView>();
		}

		protected string SortingLayerName
		{
			get { return sortingLayerName; }
			set
			{
				if (defaultSortingLayerName == null)
				{
					defaultSortingLayerName = value;
				}

				sortingLayerName = value;
				spriteRenderer.sortingLayerName = sortingLayerName;

				if (spriteAnimator)
				{
					spriteAnimator.SpriteRenderer.sortingLayerName = sortingLayerName;
				}
			}
		}

		public Sprite Sprite
		{
			get { return spriteRenderer.sprite; }
			private set
			{
				// The outline is switched off before the blocks are rebuilt, so the new default
				// block is not captured with outline settings still applied.
				ToggleAllOutline(false);
				spriteRenderer.sprite = value;
				InitMaterialPropertyBlocks();
			}
		}

		private bool IsSelected { get; set; }

		public Vector3 TooltipPosition
		{
			get
			{
				if (!spriteRenderer)
				{
					return Vector3.zero;
				}

				Vector3 pos = spriteRenderer.transform.position;
				pos.y += spriteRenderer.sprite.bounds.max.y + 6f;
				return pos;
			}
		}

		public void UpdateName(IsoItem item)
		{
			name = GetName(item);
		}

		private static string GetName(IsoItem item)
		{
			// Example: grid position 3,7 with config name hut gives 3/7:hut, or 3/7:hut preview in
			// the preview state.
			string result = string.Format("{0}/{1}:{2}", item.GridPosition.x, item.GridPosition.y,
				item.Config.name);
			if (item.State == IsoItemState.Preview)
			{
				result += " preview";
			}

			return result;
		}

		public void HandleDraggedChanged(IsoItem item)
		{
		}

		/// <summary>
		/// Also snaps the sprite child to spriteOffset, which already includes any lift.
		/// </summary>
		public void SetDisplayedPosition(IsoItem item)
		{
			Vector3 position = grid.GridToWorldPosition(item.DisplayedGridPosition.x, item.DisplayedGridPosition.y);
			transform.position = position;
			spriteRenderer.transform.localPosition = spriteOffset;
			SetSortingOrder(item);
		}

		private void SetSprite(IsoItem item)
		{
			if (item.State == IsoItemState.UnderConstruction || item.State == IsoItemState.ConstructionComplete)
			{
				Sprite = GetConstructionSpriteForSize(item.Config.width);
				spriteAnimator.gameObject.SetActive(false);
				SetSpriteOffset(Vector3.zero);
				isLifted = false;
			}
			else
			{
				UpdateSprite(item);
				Vector3 offset = isoLoader.GetSpriteOffset(Sprite.name);
				// The lift is added before SetSpriteOffset negates y, so -12 here becomes +12 in
				// spriteOffset, matching what LiftUp adds.
				if (isLifted)
				{
					offset += Vector3.up * LIFT_OFFSET;
				}

				SetSpriteOffset(offset);
				SetupAnimations(item);
			}

			if (constructionOverlay)
			{
				constructionOverlay.UpdateSprite(item);
			}

			SetupSortingLayer(item, IsSelected);
		}

		private void UpdateSprite(IsoItem item)
		{
			if (item.IsConnectable)
			{
				Sprite = isoLoader.GetSpriteForConnectable(item.Config, connectionValue);
			}
			else
			{
				Sprite = isoLoader.GetSprite(item);
			}
		}

		public void HandleUpgrade(IsoItem item)
		{
			SetSprite(item);
		}

		public void HandleStateChanged(IsoItem item, IsoItemState lastState)
		{
			SetSprite(item);
			// Update the name when going from Preview to any other state to make sure the name is set correctly after
			// creatig a new item.
			if (lastState == IsoItemState.Preview)
			{
				name = GetName(item);
			}
		}

		public virtual void HandleIsSelectableChanged(bool state)
		{
		}

		public virtual void Hover(bool state)
		{
			if (IsSelected)
			{
				return;
			}

			ToggleAllOutline(state);
		}

		public void Select(bool state, IsoItem item)
		{
			// Because of the state check, repeated events with the same state cannot stack the z
			// offset or apply the lift twice.
			if (item == null || state == IsSelected || !isoFactory.isHomeIsland ||
				item.IsContractFinished || item.HasFinishedTimer())
			{
				return;
			}

			if (NeedsOutline(item))
			{
				ToggleAllOutline(state);
			}

			// ToggleLiftUp reads item.IsSelected rather than state, so the item must already carry
			// its new selection when this event fires.
			ToggleLiftUp(item);
			IsSelected = state;

			if (IsoCategory.NeedsSelectionMarker(item.Config.category))
			{
				// Only categories that need a selection marker move in z; the -2000 on select and
				// the +2000 on deselect cancel out.
				transform.position += Vector3.forward * (state ? SELECTED_OFFSET : 2000f);
				if (!state)
				{
					SwitchToTransparentSprite(false);
				}

				// IsSelected is already set at this point, so any SetSprite call inside
				// UpdateConnections picks the selected sorting layer.
				UpdateConnections(item, state);
				SetupSortingLayer(item, state);
			}
		}

		protected virtual bool NeedsOutline(IsoItem item)
		{
			return item.Config.category == "buildings" ||
					item.Config.category == "plants" ||
					item.Config.category == "decorations" ||
					item.Config.category == "rewardables" ||
					item.Config.category == "seasonal";
		}

		private void ToggleAllOutline(bool active)
		{
			if (spriteRenderer)
			{
				ToggleShaderOutline(spriteRenderer, active);
			}

			if (spriteAnimator && spriteAnimator.SpriteRenderer)
			{
				ToggleShaderOutline(spriteAnimator.SpriteRenderer, active);
			}

			if (constructionOverlay && constructionOverlay.SpriteRenderer)
			{
				constructionOverlay.ToggleConstructionOverlayShaderOutline(active);
			}
		}

		private void ToggleShaderOutline(SpriteRenderer rendererToUse, bool active)
		{
			// Besides swapping the property block, this moves the renderer's GameObject onto the
			// outline layer, and back to the layer saved in Start when the outline is turned off.
			if (active)
			{
                rendererToUse.SetPropertyBlock(mpbOutlineEnabled);
                rendererToUse.gameObject.layer = outlineLayer;
			}
			else
			{
                rendererToUse.SetPropertyBlock(mpbDefault);
				rendererToUse.gameObject.layer = isoItemLayer;
			}
		}

		protected virtual void SwitchToTransparentSprite(bool isTranslucent)
		{
			float alpha = isTranslucent ? TRANSLUCENT_ALPHA : 1;
			SetMainSpriteRendererAlpha(alpha);
			SetAnimationAlpha(alpha);
		}

		private void SetMainSpriteRendererAlpha(float alpha)
		{
			if (spriteRenderer)
			{
				ToggleShaderCutoff(spriteRenderer, alpha);
				spriteRenderer.SetAlpha(alpha);
			}
		}

		private void SetAnimationAlpha(float alpha)
		{
			if (spriteAnimator && spriteAnimator.SpriteRenderer)
			{
				ToggleShaderCutoff(spriteAnimator.SpriteRenderer, alpha);
				spriteAnimator.SpriteRenderer.SetAlpha(alpha);
			}
		}

		private void ToggleShaderCutoff(SpriteRenderer rendererToUse, float alpha)
		{
			// At full alpha the outline block is restored if the item is selected, otherwise the
			// default block; any lower alpha uses the cutoff-disabled block. Example:
			// TRANSLUCENT_ALPHA 0.4 turns cutoff off.
			MaterialPropertyBlock defaultProps = IsSelected ? mpbOutlineEnabled : mpbDefault;
			rendererToUse.SetPropertyBlock(alpha >= 1.0f ? defaultProps : mpbCutoffDisabled);
		}

		public void Destroy(IsoItem item)
		{
			Destroy(gameObject);
		}

		public void HandleGridPositionChanged(IsoItem item, IntVector2 lastPosition)
		{
			UpdateName(item);
		}

		public void HandleNeighbourUpdated(IsoItem item)
		{
			if (!item.IsConnectable)
			{
				return;
			}

			connectionValue = GetConnectionValue(item);
			SetSprite(item);
		}

		/// <summary>
		/// Builds a 4-bit mask from neighbours that share the config id and are not selected: 1 for
		/// smaller x, 2 for smaller y, 4 for larger x, 8 for larger y. Example: matching neighbours
		/// at x-1 and at y+1 give 1 + 8 = 9. Neighbour GridPosition is compared with this item's
		/// DisplayedGridPosition.
		/// </summary>
		private int GetConnectionValue(IsoItem item)
		{
			List<IsoItem> neighbours = gridMap.GetNeighboursForItem(item)
				.Where(n => n.Config.id == item.Config.id && !n.IsSelected).ToList();
			int res = 0;
			foreach (IsoItem n in neighbours)
			{
				if (n.GridPosition.x < item.DisplayedGridPosition.x)
				{
					res += 1;
				}

				if (n.GridPosition.y < item.DisplayedGridPosition.y)
				{
					res += 2;
				}

				if (n.GridPosition.x > item.DisplayedGridPosition.x)
				{
					res += 4;
				}

				if (n.GridPosition.y > item.DisplayedGridPosition.y)
				{
					res += 8;
				}
			}

			return res;
		}

		public void HandlePlaceableChanged(IsoItem item)
		{
			SwitchToTransparentSprite(!item.IsPlaceable);
		}

		private void ToggleLiftUp(IsoItem item)
		{
			if (spriteRenderer && CanLiftUp(item))
			{
				// A running tween is completed first, so the sprite child reaches the old
				// spriteOffset before the next tween starts from it.
				if (liftAnimation != null && liftAnimation.IsPlaying())
				{
					liftAnimation.Complete();
				}

				if (item.IsSelected)
				{
					LiftUp();
				}
				else
				{
					SetDown();
				}
			}
		}

		protected virtual bool CanLiftUp(IsoItem item)
		{
			return item.Config.category != "blocker";
		}

		private void LiftUp()
		{
			if (!isLifted)
			{
				// The isLifted guard keeps repeated calls from adding the lift more than once;
				// SetDown mirrors this.
				spriteOffset += Vector3.up * Mathf.Abs(LIFT_OFFSET);
				isLifted = true;
				liftAnimation = spriteRenderer.transform.DOLocalMove(spriteOffset, LIFT_UP_DURATION);
			}
		}

		private void SetDown()
		{
			if (isLifted)
			{
				spriteOffset += Vector3.up * LIFT_OFFSET;
				isLifted = false;
				liftAnimation = spriteRenderer.transform.DOLocalMove(spriteOffset, SET_DOWN_DURATION);
			}
		}

		private void SetupSortingLayer(IsoItem item, bool state)
		{
			if (state)
			{
				SortingLayerName = "SelectedObject";
				return;
			}

			// Example: a category whose CategoryInt is 3 sorts on Default; values of 2 or less use
			// the layer SortingLayerService gives the sprite's atlas texture.
			SortingLayerName = item.Config.CategoryInt() > 2
				? "Default"
				: sortingLayer.GetSortingLayerForAtlas(Sprite.texture);
		}

		private void UpdateConnections(IsoItem item, bool isSelected)
		{
			if (!item.IsConnectable)
			{
				return;
			}

			// While selected, the mask is cleared so the unconnected sprite shows, and SetSprite
			// is skipped if the mask is already 0; deselecting recomputes the mask from the
			// neighbours.
			if (isSelected && connectionValue != 0)
			{
				connectionValue = 0;
				SetSprite(item);
			}
			else if (!isSelected)
			{
				HandleNeighbourUpdated(item);
			}
		}

		private void SetSpriteOffset(Vector3 offset)
		{
			spriteOffset = offset;
			spriteOffset.y = -spriteOffset.y;
			spriteRenderer.transform.localPosition = spriteOffset;
		}

		private Sprite GetConstructionSpriteForSize(int size)
		{
			// Width 1 uses index 0; a width of 0, or one larger than the array length, throws.
			return constructionSprites[size - 1];
		}

		private void SetupAnimations(IsoItem item)
		{
			if (spriteAnimator)
			{
				Sprite[] frames = isoLoader.GetFrames(item);

				if (frames != null)
				{
					spriteAnimator.gameObject.SetActive(true);
					spriteAnimator.Play(frames, 12);
				}
				else
				{
					spriteAnimator.gameObject.SetActive(false);
				}
			}
		}

		private void SetSortingOrder(IsoItem item)
		{
			spriteRenderer.sortingOrder = grid.GetSortingOrderForItem(item);

			if (spriteAnimator != null)
			{
				spriteAnimator.SpriteRenderer.sortingOrder = spriteRenderer.sortingOrder;
			}

			Vector3 position = transform.position;
			// z is the negated sorting order, so items with a higher order get a smaller z; a
			// selected item keeps its -2000 offset when it is repositioned.
			position.z = -spriteRenderer.sortingOrder;
			if (IsSelected)
			{
				position.z += SELECTED_OFFSET;
			}

			transform.position = position;
		}
	}
}
