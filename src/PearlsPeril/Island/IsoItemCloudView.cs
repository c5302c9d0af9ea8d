/*
 * Draws cloud tiles on the island. The view holds three sprite variants, and the controller picks
 * one of them along with a sorting layer and a rendering layer, based on the cloud quality and on
 * whether the cloud's region is currently selectable. Quality is High only when the high-quality
 * graphics feature is enabled and the player's stored cloud quality is High; otherwise it is Low.
 * Selectable clouds in normal island mode are drawn partly transparent. Outlines, the lift
 * animation and front sorting are all switched off for clouds.
 */
using PearlsPeril.Island.IsoItems;
using UnityEngine;

namespace PearlsPeril.Island
{
	public class IsoItemCloudView : IsoItemView
	{
		public Sprite LowQualitySprite;
		public Sprite HighQualitySprite;
		public Sprite HighQualityUnlockableSprite;
	}
}

namespace PearlsPeril.Island.IsoItems
{
	using GameState;
	using Shared;

	public class IsoItemCloudViewController : IsoItemViewController
	{
		/// <summary>
		/// Alpha for unlockable clouds; the high-quality value is nearly opaque.
		/// </summary>
		const float LOW_QUALITY_UNLOCK_ALPHA = 0.6f;
		const float HIGH_QUALITY_UNLOCK_ALPHA = 0.92f;

		const string MONUMENT_SORTING_LAYER_NAME = "Default";
		const string DEFAULT_SORTING_LAYER_NAME = "Clouds";

		#region Injected services
		[Alsanor.MinMVC.Inject]
		public IRegionManager regionManager;

		[Alsanor.MinMVC.Inject]
		public IIslandModel islandModel;

		[Alsanor.MinMVC.Inject]
		public IFeaturesService featuresService;

		[Alsanor.MinMVC.Inject]
		public IPlayerPrefsService playerPrefsService;
		#endregion

		/// <summary>
		/// Set in Init before base.Init runs, because base.Init calls InitializeView, which reads
		/// it through UpdateQuality.
		/// </summary>
		private IsoItemCloudView View { get; set; }

		protected override bool ShouldDisplayOutline { get { return false; } }

		protected override bool CanRunLiftAnimation { get { return false; } }
		protected override bool ShouldSortToFront { get { return false; } }

		public override void Init(IsoItem isoItem, IsoItemView isoItemView)
		{
			View = (IsoItemCloudView) isoItemView;
			base.Init(isoItem, isoItemView);
		}

		protected override void InitializeView()
		{
			UpdateQuality();

			if (IsUnlockable)
			{
				RenderAsUnlocked();
			}
		}

		/// <summary>
		/// True only in normal island mode and only when the region at the cloud's logical grid
		/// position can be selected.
		/// </summary>
		bool IsUnlockable
		{
			get
			{
				return islandModel.Mode == IslandModus.Normal && regionManager.IsRegionForGridPositionSelectable(IsoItem.GridPosition);
			}
		}

		public void UpdateQuality()
		{
			// The same layer goes to the view's renderers and to the SortingGroup, so the group
			// and its children stay on one layer.
			string sortLayer = CloudLayerName;

			View.SortingLayerName = sortLayer;
			SortingGroup.sortingLayerName = sortLayer;

			if (CloudsQuality == GraphicsQuality.High)
			{
				// High quality chooses between two sprites depending on whether the cloud is
				// unlockable; low quality always uses one sprite.
				View.Sprite = !IsUnlockable ? View.HighQualitySprite : View.HighQualityUnlockableSprite;

				View.gameObject.SetLayerRecursively(LayerMask.NameToLayer("clouds"));
			}
			else
			{
				View.Sprite = View.LowQualitySprite;

				View.gameObject.SetLayerRecursively(LayerMask.NameToLayer("iso_items_6"));
			}
		}

		protected override void UpdateGameObjectForDebugging(bool updateLayers = true)
		{
			// Always passes false for updateLayers, whatever the caller asked for.
			base.UpdateGameObjectForDebugging(updateLayers: false);
		}

		string CloudLayerName
		{
			get
			{
				// "Default" is used only for a low-quality cloud whose displayed position is in
				// CloudTouchesMonument's list; all other cases use "Clouds". For example, (10,5)
				// at low quality gives "Default", and at high quality gives "Clouds".
				return CloudTouchesMonument(IsoItem.DisplayedGridPosition) && CloudsQuality == GraphicsQuality.Low ?
					MONUMENT_SORTING_LAYER_NAME : 
					DEFAULT_SORTING_LAYER_NAME;
			}
		}

		GraphicsQuality CloudsQuality
		{
			get
			{
				// Without the feature flag the player's preference is ignored and Low is returned.
				return featuresService.IsFeatureEnabled(FeatureType.HIGH_QUALITY_GRAPHICS) ? 
					playerPrefsService.Data.graphics.cloudsQuality : 
					GraphicsQuality.Low;
			}
		}

		/// <summary>
		/// Compares the position against six fixed coordinates and returns false for any other
		/// position.
		/// </summary>
		bool CloudTouchesMonument(IntVector2 gridPosition)
		{
			int x = gridPosition.x, y = gridPosition.y;
			if
			(
				(x == 15 && y == 10)
				||
				(x == 10 && y == 10)
				||
				(x == 15 && y == 5)
				||
				(x == 10 && y == 5)
			)
			{
				return true;
			}

			if
			(
				(x == 5 && y == 20)
				||
				(x == 0 && y == 20)
			)
			{
				return true;
			}

			return false;
		}

		void SetAlpha(float value)
		{
			var renderer = View.spriteRenderer;

			var color = renderer.color;
			color.a = value;
			renderer.color = color;
		}

		/// <summary>
		/// Empty on purpose compared with the base, which resets the sprite and animation alpha to
		/// 1; an unlocked cloud therefore keeps its partial alpha after deselection.
		/// </summary>
		protected override void OnDeselected()
		{
		}

		public override Vector2 GetToolTipPosition()
		{
			var position = View.transform.position;
			// The tooltip sits at the sprite's bounds center, measured from the view's world
			// position.
			position += View.Sprite.bounds.center;
			return (Vector2)position;
		}

		public void RenderAsUnlocked()
		{
			// Alpha depends only on quality: 0.6 at low quality and 0.92 at high quality.
			SetAlpha(CloudsQuality != GraphicsQuality.High ? LOW_QUALITY_UNLOCK_ALPHA : HIGH_QUALITY_UNLOCK_ALPHA);
		}
	}
}
