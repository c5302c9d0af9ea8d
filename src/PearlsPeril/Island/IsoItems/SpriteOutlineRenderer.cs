/*
 * Toggles a sprite's shader outline and cutoff flags through a MaterialPropertyBlock, optionally
 * moving its object to the outline layer while outlined. Reset must run first because it creates
 * the block that the other methods write and reapply.
 */
using UnityEngine;

namespace PearlsPeril.Island.IsoItems
{
	public class SpriteOutlineRenderer
	{
		const string CUTOFF_PROPERTY_NAME = "_UseCutoff";
		const string OUTLINE_PROPERTY_NAME = "_EnableOutline";
		const string OUTLINE_LAYER_NAME = "outline";

		static readonly int OutlineLayer;
		readonly bool disableLayerSwitching;
		readonly int originalLayer;
		readonly SpriteRenderer spriteRenderer;
		readonly bool enableCutoff;

		MaterialPropertyBlock materialPropertyBlock;

		static SpriteOutlineRenderer()
		{
			// The layer index is resolved once for all instances.
			OutlineLayer = LayerMask.NameToLayer(OUTLINE_LAYER_NAME);
		}

		public SpriteOutlineRenderer(SpriteRenderer spriteRenderer, bool disableLayerSwitching = false, bool enableCutoff = true)
		{
			this.spriteRenderer = spriteRenderer;
			this.disableLayerSwitching = disableLayerSwitching;
			this.enableCutoff = enableCutoff;
			// The layer at construction is what Reset and ClearOutline return to.
			this.originalLayer = spriteRenderer.gameObject.layer;
		}

		public void Reset()
		{
			SwitchToLayer(this.originalLayer);
			if (this.materialPropertyBlock == null) {
				this.materialPropertyBlock = new MaterialPropertyBlock();
			}
			// Reading the renderer's current block keeps its other properties when the block is
			// set again.
			this.spriteRenderer.GetPropertyBlock(this.materialPropertyBlock);
			SetCutoff(this.enableCutoff ? 1 : 0);
		}

		public void SetCutoff(float alpha)
		{
			// The outline flag follows the current layer. Cutoff is binary: an alpha of 1 gives 1,
			// while 0.99 gives 0.
			this.materialPropertyBlock.SetFloat(OUTLINE_PROPERTY_NAME, this.spriteRenderer.gameObject.layer == OutlineLayer ? 1 : 0 );
			this.materialPropertyBlock.SetFloat(CUTOFF_PROPERTY_NAME, alpha >= 1f ? 1 : 0);
			this.spriteRenderer.SetPropertyBlock(this.materialPropertyBlock);
		}

		public void DrawOutline()
		{
			this.materialPropertyBlock.SetFloat(OUTLINE_PROPERTY_NAME, 1f);
			this.spriteRenderer.SetPropertyBlock( this.materialPropertyBlock );
			SwitchToLayer(OutlineLayer);
		}

		public void ClearOutline()
		{
			this.materialPropertyBlock.SetFloat(OUTLINE_PROPERTY_NAME, 0f);
			this.spriteRenderer.SetPropertyBlock(this.materialPropertyBlock);
			SwitchToLayer(this.originalLayer);
		}

		void SwitchToLayer(int layerIndex)
		{
			// With switching disabled the layer never changes, so SetCutoff turns the outline on
			// only if the object already sat on the outline layer.
			if (this.disableLayerSwitching)
				return;
			this.spriteRenderer.gameObject.layer = layerIndex;
		}
	}
}
